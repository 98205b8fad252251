using CalvoDor2.Core.Services;
using System;

namespace CalvoDor2.Core.Model
{
    public static class ConfigUtils
    {
        /// <summary>
        /// True for a signed-in staff account (an @fendelix.com email) or when the web app is
        /// served from this machine; read from the saved settings.
        /// </summary>
        public static bool IsFendelixEmailOrLocalHost()
        {
            var config = new ConfigService().GetConfig();
            var email = config.UserInfo?.User?.Email ?? string.Empty;
            return email.EndsWith("@fendelix.com", StringComparison.OrdinalIgnoreCase)
                || new Uri(config.UrlConfig.WebView).IsLoopback;
        }
    }
}
