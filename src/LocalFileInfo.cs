/*
 * Pairs a file path with a block name, using "All" when the block name is null or empty. Every
 * access reads the file's last-write time afresh and formats it as a short date.
 */
using System;
using System.IO;
using System.Windows;
using D20RulesEngine;

namespace RulesEngineCommon
{
	public class LocalFileInfo
	{
		public string filename;
		public string blockname;
		public DateTime LastModifiedObj { get { return File.GetLastWriteTime (filename); } }
		public string LastModified { get { return LastModifiedObj.ToShortDateString (); } }

		public LocalFileInfo (string fn, string bn)
		{
			filename	= fn;
			blockname	= string.IsNullOrEmpty (bn) ? "All" : bn;
		}
	}
}
