using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using CalvoDor2.Core.Services.Interfaces;
using Calvodor2.Logging;
using Newtonsoft.Json;
using System;
using System.IO;

namespace CalvoDor2.Core.Services
{
    /// <summary>
    /// Keeps the settings as JSON in the user's app-data folder. The file is read once, on first
    /// use; every caller then shares the same Config object until SaveConfig writes it back.
    /// </summary>
    public class ConfigService : IConfigService
    {
        /// <summary>
        /// Where the services are found when the file names none: this machine.
        /// </summary>
        public const string DefaultServerUrl = "http://127.0.0.1:5050/";

        private readonly string _path;
        private readonly object _lock = new object();
        private Config _config;

        public ConfigService() : this(Path.Combine(Utility.GetAppDataFolder(), "config.json"))
        {
        }

        internal ConfigService(string path)
        {
            _path = path;
        }

        public Config GetConfig()
        {
            lock (_lock)
            {
                if (_config == null)
                {
                    _config = Load();
                }
                return _config;
            }
        }

        public void SaveConfig()
        {
            lock (_lock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_path));
                    File.WriteAllText(_path, JsonConvert.SerializeObject(GetConfig(), Formatting.Indented));
                }
                catch (Exception e)
                {
                    LogService.LogError("Failed to save config", e);
                }
            }
        }

        public UrlConfig GetUrlConfig()
        {
            return GetConfig().UrlConfig;
        }

        /// <summary>
        /// A missing or unreadable file gives the defaults; URL settings the file lacks are filled
        /// with the defaults.
        /// </summary>
        private Config Load()
        {
            Config config = null;
            try
            {
                if (File.Exists(_path))
                {
                    config = JsonConvert.DeserializeObject<Config>(File.ReadAllText(_path));
                }
            }
            catch (Exception e)
            {
                LogService.LogError("Failed to read config", e);
            }

            config = config ?? new Config();
            config.ToolbarState = config.ToolbarState ?? new ToolbarState();
            var urls = config.UrlConfig = config.UrlConfig ?? new UrlConfig();
            urls.WebView = urls.WebView ?? DefaultServerUrl;
            urls.ApiApp = urls.ApiApp ?? DefaultServerUrl;
            urls.FileApp = urls.FileApp ?? DefaultServerUrl;
            urls.StorageApp = urls.StorageApp ?? DefaultServerUrl;
            urls.StorageBucket = urls.StorageBucket ?? "calvodor2";
            return config;
        }
    }
}
