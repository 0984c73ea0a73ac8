namespace EVREREN.SecurID.Hardware
{
    /// <summary>
    /// Carries the three values that LaunchPrivoDorHelper passes for a launch done by the
    /// service.
    /// </summary>
    internal class LaunchPrivoDorHelperArgs
    {
        public string WorkingDirectory { set; get; }

        public int ParentPid { set; get; }

        public string PipeName { set; get; }
    }
}
