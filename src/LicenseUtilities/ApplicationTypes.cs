/*
 * Maps licence type ids to application names read from ApplicationTypes.txt, with "Unknown" for
 * any id the file lacks.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LicenseUtilities
{
	public class ApplicationTypes
	{
		private readonly Dictionary<ushort, string> _names = new Dictionary<ushort, string>();

		// Reads the lines "licence type id;application name" of ApplicationTypes.txt beside the program.
		public ApplicationTypes()
		{
			foreach (var line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "ApplicationTypes.txt")))
			{
				var fields = line.Split(';');
				// Lines without exactly one ';' or with a non-numeric id are skipped; a repeated
				// id keeps its last name, e.g. "3;A" then "3;B" gives B.
				if (fields.Length == 2 && ushort.TryParse(fields[0], out var licenseTypeId))
				{
					_names[licenseTypeId] = fields[1].Trim();
				}
			}
		}

		public string GetApplicationName(ushort licenseTypeId)
		{
			return _names.TryGetValue(licenseTypeId, out var name) ? name : "Unknown";
		}
	}
}
