namespace mireza.Migration.Google
{
  public partial class GoogleLicensingService
  {
    /// <summary>Licensing API product of Google Vault (the older 008 copy lists the same product).</summary>
    private readonly string _productId = "Google-Vault";
  }
}
