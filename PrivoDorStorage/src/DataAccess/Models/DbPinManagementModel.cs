namespace PrivoDor.Storage.DataAccess.Models
{
    /// <summary>
    /// One row with the app PIN state: wrong PINs entered in a row and whether the PIN must be
    /// changed.
    /// </summary>
    public class DbPinManagementModel
    {
        public int Id { get; set; }
        public int BadPinCount { get; set; }
        public bool ChangePinRequired { get; set; }
    }
}
