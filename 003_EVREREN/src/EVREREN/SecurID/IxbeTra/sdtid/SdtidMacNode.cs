namespace EVREREN.SecurID.IxbeTra.sdtid
{
    internal class SdtidMacNode
    {
        public string Prefix { get; set; }
        public string NodeName { get; set; }
        public string Utf8NodeValue { get; set; }

    }
}
