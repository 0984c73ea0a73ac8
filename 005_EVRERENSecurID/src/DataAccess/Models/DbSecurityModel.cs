/*
 * Holds an integer id and two byte arrays, Ekd and Eks.
 */
namespace EVREREN.SecurID.DataAccess.Models
{
    class DbSecurityModel
    {
        public int Id { get; set; }
        public byte[] Ekd { get; set; }
        public byte[] Eks { get; set; }
    }
}
