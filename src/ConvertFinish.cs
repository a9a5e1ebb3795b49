/*
 * Zips a work directory into a .wgt archive saved inside that same directory, and returns only the
 * archive's file name.
 */
using System;
using Ionic.Zip;

namespace Galnodex.Colorado {
	internal class ConvertFinish {
		public ConvertFinish() {}
		internal string finishConversion(string myWorkDir, string name) {
			string[] subnametemp = name.Split('.');
			string subname = string.Empty;
			// Rejoins every dot part except the last, so "a.b.xml" becomes "a.b.wgt"; a name with
			// no dot becomes just "wgt".
			for(int i = 0; i < subnametemp.Length-1; i++) {
				subname += subnametemp[i];
				subname += ".";
			}
			subname += "wgt";
			using (ZipFile zipfile = new ZipFile()) {
				zipfile.AddDirectory(myWorkDir);
				zipfile.Save(System.IO.Path.Combine(myWorkDir, subname));
			}
			return subname;
		}
	}
}
