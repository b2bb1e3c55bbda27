// Stand-in for the maker's configuration library: the settings that the installer reads at start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DentalConfig {
    public static class ConfigBase {
        public static ApplicationSettings ApplicationSettings { get; } = new ApplicationSettings();
    }

    public class ApplicationSettings {
        /// <summary>
        /// the arguments after the program name that name existing files
        /// </summary>
        public List<string> CommandLineFiles { get; } = Environment.GetCommandLineArgs().Skip(1).Where(File.Exists).ToList();
    }
}
