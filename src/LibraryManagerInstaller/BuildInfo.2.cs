namespace LibraryManagerInstaller
{
	public static class BuildInfo
	{
			public static readonly int BuildNumberDay = 8820;
			/// <summary>
			/// Fixed text set when the build is made; it is not read from the environment at run
			/// time.
			/// </summary>
			public static readonly string BuildSystemString = "welnodor GmbH, Dental CAD, Build System, Date: 2024-02-24-22:00:00, BuildDay: 8820, Type: generic-librarymanager-net6, Compiler: VC2022-64bit MSBuild: 17.6.3.22601 CL: 19.36.32545 CSC: 4.6.0-3.23329.3, DotNetVersion: 6.0, VSSolution: LibraryManager/LibraryManager.sln, VSConfiguration: ReleaseNET6|x64, BranchName: release3.2, Revisions: selmetec/dentalconfig.git@7abf89007b0834f7da2013deb618a5f60d9d1606 selmetec/dentalconfigcontrol.git@8f69f10cc661402772c3bae7fadc4d3a3ba2fa86 selmetec/opensource.dll-licenses.git@d67b3574acfc83070af1f56bb907ca83193bd828 selmetec/skins.git@7cb1eb48ab66b1645cdb41ea1ce559de469a0935 evlelia/librarymanager.git@20d5c0f25fcdae4ff2abdffe24008c2c77a8bc68";
	}
}
