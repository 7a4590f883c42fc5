// Part of a stand-in for an EMR system's integration module, written from the EMR contract: its
// settings, kept by a persistor in the Flash folder and laid out by the generic configuration page.
using System.IO;
using Quaratro.Framework.Core;
using Quaratro.Framework.Core.GuiAttributes;

namespace FolderExchange
{
    /// <summary>
    /// The module's settings.
    /// </summary>
    public class FolderExchangeSettings : PropertyBag
    {
        public FolderExchangeSettings()
        {
            ExchangeFolder = Path.Combine(PersistorConfiguration.Folder, "FolderExchange");
        }

        /// <summary>
        /// The folder shared with the EMR: measurements are written there and the patient file is
        /// read from there. By default FolderExchange in the Flash folder.
        /// </summary>
        [GuiFolder]
        public string ExchangeFolder { get; set; }
    }

    /// <summary>
    /// The module's configuration: its settings in FolderExchange.xml in the Flash folder.
    /// </summary>
    public class FolderExchangeConfiguration : Persistor<FolderExchangeSettings>
    {
        public FolderExchangeConfiguration()
            : base("FolderExchange.xml")
        {
        }
    }
}
