// Stand-in for the Syncfusion.Licensing package: license registration. No key is valid here:
// nothing is recorded and the controls stay unlicensed.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
