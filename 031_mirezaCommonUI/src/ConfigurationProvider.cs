/*
 * Keeps one process-wide configuration object behind a static accessor and reapplies the
 * multi-server settings whenever it is created, loaded or explicitly checked. Reset swaps in a new
 * instance, so a reference taken earlier from Data still points at the old object.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.Windows;
using System.Configuration;
namespace mireza.Common.UI
{
    public static class ConfigurationProvider
    {
        static ConfigurationInternal _data = new ConfigurationInternal();
        static ConfigurationProvider()
        {
        }

        public static mireza.Migration.Core.Configuration Data
        {
            get { return _data; }
        }


        public static void Reset()
        {
            _data = new ConfigurationInternal();
        }



        public static void EnsureMultiServerSettings()
        {
            _data.MultiEnsuranceCheck();
        }


        internal sealed class ConfigurationInternal : mireza.Migration.Core.Configuration
        {
            public ConfigurationInternal() : base()
            {
                MultiEnsuranceCheck();
            }

            public override void Load(string fileName, bool looksupable = true, bool reFind = true, bool twoWayMath = false)
            {
                base.Load(fileName, looksupable, reFind, twoWayMath);
                // Rerun after the base load, since the loaded file may switch MultiServerMigration
                // on.
                MultiEnsuranceCheck();
            }

            /// <summary>
            /// Does nothing while the flag is off. When the flag is on, it forces the name and
            /// hybrid database use. The connection string changes only if a HybridDb entry exists
            /// in the application config.
            /// </summary>
            public void MultiEnsuranceCheck()
            {
                if (MultiServerMigration)
                {
                    this.ApplicationName = "MultiGetter";
                    this.UseHybridDb = true;

                    if (ConfigurationManager.ConnectionStrings["HybridDb"] != null)
                    {
                        this.SqlConnectionString = ConfigurationManager.ConnectionStrings["HybridDb"].ConnectionString;
                    }
                }
            }
        }

    }
}
