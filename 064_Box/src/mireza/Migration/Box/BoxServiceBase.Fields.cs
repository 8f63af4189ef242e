namespace mireza.Migration.Box
{
    public abstract partial class BoxServiceBase
    {
        /// <summary>
        /// Query parameter that names the fields a Box reply must carry.
        /// </summary>
        protected const string NameValuePath = "fields";
    }
}
