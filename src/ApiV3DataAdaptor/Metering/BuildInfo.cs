/*
 * Reports two version strings, one read from a registry value and one from the file version of a
 * DLL found next to this assembly's folder. Each falls back to 1.0.0 when its source gives
 * nothing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using Bloomberg.Util;

namespace ApiV3DataAdaptor.Metering
{
	public class BuildInfo
	{
		private const string RTD_SERVER = "bbrtd.dll";
		private const string ACTIVEX = "activex";
		private const string OFFICE_TOOLS = "Office Tools";
		private const string OT_VERSION = "OTVersion";
		private static readonly string SEPARATOR = Path.DirectorySeparatorChar.ToString();
		private const string DEFAULT_VERSION = "1.0.0";

		public static string OfficeToolsVersion
		{
			get 
			{
				object otVersion = null;
				// The nested using blocks dispose both keys once the value is read. A missing
				// value leaves otVersion null, which yields the default.
				using (IRegistryKey blpRegistryRoot = BaseRegistryKey.GetBlpRegistryRoot())
				using (IRegistryKey officeTools = blpRegistryRoot.OpenKey(OFFICE_TOOLS, false))
				{
					otVersion = officeTools.GetValue(OT_VERSION);
				}
		    	return (otVersion != null) ? otVersion.ToString() : DEFAULT_VERSION; 
			}
		}

		public static string RtdServerVersion 
		{
			get
			{				
				string dllDirectory = Path.GetDirectoryName(MethodBase.GetCurrentMethod().DeclaringType.Module.FullyQualifiedName);
				// Drops the last segment of the module's folder and appends activex and the DLL
				// name. For example, a module in A\B gives A\activex\bbrtd.dll.
				string rtdServerPath = dllDirectory.Substring(0, dllDirectory.LastIndexOf(SEPARATOR)) + SEPARATOR + ACTIVEX + SEPARATOR + RTD_SERVER;

				if (File.Exists(rtdServerPath))
				{							
					return FileVersionInfo.GetVersionInfo(rtdServerPath).FileVersion.Replace(",", ".").Replace(" ", String.Empty);
				}

				return DEFAULT_VERSION;
			}
		}
	}
}
