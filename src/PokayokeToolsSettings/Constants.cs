/*
 * Shared fixed values for the settings tool: file and embedded-resource names, the default serial
 * device label, timing values, and command-line switch strings.
 */
using System;
using System.IO;

namespace PokayokeToolsSettings
{
    public static class Constants
    {
        public const string ApplicationName = "Pokayoke Tools Settings";
        public const string ApplicationSettingFilename = "general_setting.json";
        /// <summary>
        /// Full manifest resource name; GetEmbeddedResourceStringByName matches resources by
        /// suffix, so both this whole name and its tail resolve.
        /// </summary>
        public const string ThirdpartyLicenseFileResourceIdentifier = "PokayokeToolsSettings.3rdparty_licenses.tsv";
        public const string CoreKeyFile = "num.lib";
        public const string DefaultComDeviceName = "Silicon Labs CP210x USB to UART Bridge";

        public const int ReconnectWaitingTime = 10;
        public const int MinSettingInProgressTime = 1500;

        public const char BootupArgumentKeyValueSeparator = '=';
        public const string DebugWindowEnabledArgument = "/debug_window";
        public const string UseDummyComPortArgument = "/dummy_com_port";
        public const string DebugMenuEnabledArgument = "/debug_menu";
        public const string IgnoreFirmwareVersionCompatibleCheckArgument = "/ignore_firmware_version_compatible_check";
        public const string AllCommandSuccessfulForceArgument = "/all_command_sucessful_force";
        public const string AllCommandFailedForceArgument = "/all_command_failed_force";

        /// <summary>
        /// Evaluated once, at type initialisation: the per-user local application data folder plus
        /// a subfolder named PokayokeToolsSettings, taken from the namespace through nameof.
        /// </summary>
        public static readonly string ApplicationDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), $"{nameof(PokayokeToolsSettings)}");
    }
}
