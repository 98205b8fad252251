using CalvoDor2.Core.Model;

namespace CalvoDor2.Core.Services.Interfaces
{
    public interface IConfigService
    {
        /// <summary>
        /// The settings in memory; changes are kept on disk only after SaveConfig.
        /// </summary>
        Config GetConfig();

        void SaveConfig();

        UrlConfig GetUrlConfig();
    }
}
