using System;
using System.IO;
using log4net.Util;
using Torritix.Services.PHome.Setting;

namespace Torritix.Services.PHome.Log
{
	/// <summary>
	/// Writes the Special Library Log Folder to the output stream.
	/// </summary>
	public class SpecialFolderPatternConverter : PatternConverter
	{
		/// <summary>
		/// Write the object to the writer
		/// </summary>
		/// <param name="writer"><see cref="TextWriter"/> that will be 
		/// receiving the settings' data</param>
		/// <param name="state">unused</param>
		/// <remarks>
		/// uses the <see cref="Settings.LogDir"/> property.
		/// </remarks>
		override protected void Convert(TextWriter writer, object state)
		{
			// The folder is read from Settings each time the pattern is converted, so it reflects
			// the value current at that time.
			Settings s = Settings.GetInstance();
			// A null LogDir writes nothing, which leaves the path without this segment.
			writer.Write(s.LogDir);
		}
	}
}
