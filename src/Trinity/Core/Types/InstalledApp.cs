namespace Trinity.Core.Types {
    /// <summary>
    /// Whether a partner app (by its code) is installed on the device; cached on disk as XML for
    /// ad targeting.
    /// </summary>
    public class InstalledApp {
        public string appCode;
        public bool isInstalled;
    }
}
