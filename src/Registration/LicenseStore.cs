/*
 * Looks up license entries in an XML file under a fixed data folder and keeps per-name values
 * under a current-user registry key. FindLicense returns an entry only when a node matching the
 * name is enabled and its third child parses to a number above the value MainForm.FQIeARJBUL
 * returns. IsLicensed wraps FindLicense. IsTrialExpired combines it with the last-check date that
 * UpdateLastChecked writes. Every registry method opens the same two-level key path and creates it
 * if it is absent.
 */
namespace Registration
{
	using System;

	/// Reads license entries and registration settings.
	internal class LicenseStore
	{
		internal static string DataFolder;

		/// Looks up the license entry for the given name in the data folder's XML file.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static Licensing.LicenseInfo FindLicense(string c)
		{
			// While this FrmRegistration flag is set, no file is read and every name counts as
			// unlicensed.
			if (BramebexHHGenerator.FrmRegistration.SqqGAXytcg)
			{
				return null;
			}

			System.Xml.XmlDocument e = new System.Xml.XmlDocument();
			// A null resolver stops the loader from fetching external entities or DTDs that the
			// file refers to.
			e.XmlResolver = null;
			e.Load(LicenseStore.DataFolder + Strings.Resources.PepD9sAI71(25694));
			System.Xml.XmlNodeList k = e.GetElementsByTagName(Strings.Resources.PepD9sAI71(25718));
			foreach (System.Xml.XmlNode p in k)
			{
				// The name comes from the node's first attribute. A node without attributes
				// throws, and the exception leaves the method.
				string s = p.Attributes[0].Value.ToString();
				// Names match without regard to case. A null c throws here.
				if (c.ToLower().Equals(s.ToLower()))
				{
					Licensing.LicenseInfo t = new Licensing.LicenseInfo();
					// The first child decides whether the entry is enabled. Disabled entries are
					// skipped, and the loop goes on to later nodes.
					t.jDRlhWjRAm = p.ChildNodes[0].InnerText.ToLower().Equals(Strings.Resources.PepD9sAI71(1464));
					if (t.jDRlhWjRAm)
					{
						t.FvmlRM1BDr = p.ChildNodes[1].InnerText;
						t.in6lF30Wyb = LicenseStore.DataFolder + t.FvmlRM1BDr;
						t.DyUlGF3xml = c;
						t.EDklTZp1to = p.ChildNodes[2].InnerText;
						int x = -1;
						// The third child must parse as an int greater than the value from
						// MainForm. Otherwise the loop keeps searching, so a later node with the
						// same name can still match.
						if (int.TryParse(t.EDklTZp1to, out x) && x > BramebexHHGenerator.MainForm.FQIeARJBUL())
						{
							return t;
						}
					}
				}
			}

			return null;
		}

		/// Reads a value from the settings registry key.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static string ReadRegistryValue(string c)
		{
			try
			{
				Microsoft.Win32.RegistryKey e = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Strings.Resources.PepD9sAI71(25736));
				Microsoft.Win32.RegistryKey i = e.CreateSubKey(Strings.Resources.PepD9sAI71(10096));
				// A missing value makes GetValue return null, ToString then throws, and the catch
				// below handles it.
				string k = i.GetValue(c).ToString();
				i.Close();
				e.Close();
				return k;
			}
			catch (System.Exception)
			{
			}

			// Any failure, including a missing value, yields this fallback string.
			return Strings.Resources.PepD9sAI71(25796);
		}

		/// Writes a value to the settings registry key.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void WriteRegistryValue(string c, string e)
		{
			Microsoft.Win32.RegistryKey i = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Strings.Resources.PepD9sAI71(25736));
			Microsoft.Win32.RegistryKey k = i.CreateSubKey(Strings.Resources.PepD9sAI71(10096));
			k.SetValue(c, (object)e);
			k.Close();
			i.Close();
		}

		/// Returns whether a license entry exists for the given name.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static bool IsLicensed(string c)
		{
			return LicenseStore.FindLicense(c) != null;
		}

		/// Returns whether the user should check the registration expiration or recheck registration.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static bool IsTrialExpired(string c, bool e)
		{
			try
			{
				bool i = false;
				try
				{
					Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Strings.Resources.PepD9sAI71(25736));
					Microsoft.Win32.RegistryKey o = k.CreateSubKey(Strings.Resources.PepD9sAI71(10096));
					object p = o.GetValue(Strings.Resources.PepD9sAI71(25804) + c);
					DateTime s = System.DateTime.Now;
					if (p != null)
					{
						// On failure TryParse sets s to DateTime.MinValue, which makes the span
						// huge and counts the check as due.
						DateTime.TryParse(p.ToString(), out s);
					}

					k.Close();
					o.Close();
					if (p == null)
					{
						i = true;
					}
					else
					{
						DateTime x = System.DateTime.Now;
						System.TimeSpan t = x.Subtract(s);
						// A check is due once five or more days have passed. A date written at any
						// time on day 1 parses as midnight of that day, so a read at any time on
						// day 6 gives at least 5.
						i = t.TotalDays >= 5d;
					}
				}
				catch (System.Exception)
				{
					i = true;
				}

				// Precedence makes this (!e | i) && IsLicensed(c). With e false the date is
				// ignored, and in every case the name must still have a license entry.
				return !e | i && LicenseStore.IsLicensed(c);
			}
			catch (System.Exception)
			{
			}

			return false;
		}

		/// Stores the current date as the last check date for the given name.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void UpdateLastChecked(string c)
		{
			Microsoft.Win32.RegistryKey e = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Strings.Resources.PepD9sAI71(25736));
			Microsoft.Win32.RegistryKey i = e.CreateSubKey(Strings.Resources.PepD9sAI71(10096));
			// Only the long date form is stored, so the age counted above starts at midnight of
			// the check day.
			i.SetValue(Strings.Resources.PepD9sAI71(25804) + c, (object)System.DateTime.Now.ToLongDateString());
			i.Close();
			e.Close();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static LicenseStore()
		{
			LicenseStore.DataFolder = Strings.Resources.PepD9sAI71(25838);
		}
	}
}
