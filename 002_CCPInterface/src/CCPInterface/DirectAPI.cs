namespace CCPInterface {
    /// <summary>The body of a Direct API (JSON) bankcard request.</summary>
    public class DirectAPI {
        public Amounts Amounts { get; set; }
        public Vault Vault { get; set; }
    }

    public class Amounts {
        public double Total { get; set; }
    }

    /// <summary>The vault token to charge, and what to do with it ("Read": use the stored card).</summary>
    public class Vault {
        public string Token { get; set; }
        public string Operation { get; set; }
    }
}
