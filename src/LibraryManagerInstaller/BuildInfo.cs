namespace LibraryManagerInstaller {
    /// <summary>
    /// additional information
    /// </summary>
    public static class BuildInfo {
        /// <summary>
        /// number of day that is incremented on every day
        /// </summary>
        public static readonly int BuildNumberDay = 9823;

        /// <summary>
        /// information of the build on the build system
        /// </summary>
        public static readonly string BuildSystemString = "welnodor GmbH, Dental CAD, Build System, Date: 2026-11-23-09:27:53, BuildDay: 9823, Type: generic-librarymanager-net10, Compiler: VC2026-64bit MSBuild: 18.6.3.22110 CL: 19.44.35222 CSC: 5.9.0-1.26523.112, DotNetVersion: 10.0, VSSolution: LibraryManager/LibraryManager.sln, VSConfiguration: ReleaseNET10|x64, BranchName: release3.3, Revisions: dentalconfig.git@1978e59b308d94ee7036f9c813d3db845056790c dentalconfigcontrol.git@e19b8968811d5ed9e7afdce44b3895a1787f461b librarymanager.git@c3f4d2c515a6eb4e311e4a79de3a3b3731c9d5a6 opensource.dll-licenses.git@06f24ceffcd5e9d47eb6e5a10a36e3f013577f04 skins.git@091c8eb344d4329b5589923829db0f709c5e3286";
    }
}
