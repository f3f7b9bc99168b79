/*
 * Builds diagnostic entries and appends them to a text log under the common application data
 * folder, also echoing each entry to trace output when a per-user registry flag is on. Every
 * overload funnels into the three-argument Log, which puts one entry together in a StringBuilder
 * and appends it to the file, so a failure while logging goes to the console instead of being
 * thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;

namespace MyDock
{
    public static class Error
    {
		/// <summary>
		/// Subfolder relative to CommonApplicationData; ErrorDirectory and ErrorPath are derived
		/// from it once, when the type initializes.
		/// </summary>
		public const string ProgramDataPath = @"Torritix\TorritixDock";
		public static readonly string ErrorDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ProgramDataPath);
		public static readonly string ErrorPath = Path.Combine(ErrorDirectory, "error_log.txt");
		/// <summary>
		/// An entry gets a "Version Internal" line only when this is non-empty.
		/// </summary>
		public static string VersionInternal = "";
		public static string VersionNum = "";

		#region OVERLOADS

		public static void Log(string message)
		{
			Log("General", message, null);
		}
		public static void Log(string context, string message)
		{
			Log(context, message, null);
		}
		public static void Log(string context, Exception ex)
		{
			Log(context, "", ex);
		}
		public static void Log(Exception ex)
		{
			// Passing an empty context means no Context line is written, unlike the message-only
			// overload, which uses "General".
			Log("", "", ex);
		}

		#endregion

		/// <summary>
		/// Read from the registry on every access, with no caching; true only when the Debug value
		/// is the string "1", so a missing key, a numeric value or any exception gives false.
		/// </summary>
		public static bool ShowDebugOutput {
			get { 
				bool showOutput = false;
				try
				{
					RegistryKey softwareKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Jalmetro", true);
					if (softwareKey != null)
					{
						try
						{
							object val = softwareKey.GetValue("Debug", "0");
							if (val != null && val is string)
								showOutput = (string)val == "1";
						}
						catch
						{
						}

						softwareKey.Close();
					}
				} catch {}
				return showOutput; 
			}
		}

		public static void Log(string context, string message, Exception ex)
		{
			// Nulls become empty so the Length checks below cannot throw.
			if (context == null) context = "";
			if (message == null) message = "";
			try
			{
				if (!Directory.Exists(Error.ErrorDirectory)) Directory.CreateDirectory(Error.ErrorDirectory);
                StringBuilder sb = new StringBuilder();
				// The blank-line separator is added only when earlier entries exist, so a new log
				// does not start with empty lines.
				if (File.Exists(Error.ErrorPath)) sb.Append(Environment.NewLine + Environment.NewLine);
				sb.AppendLine("-- [" + DateTime.Now + "] ----------------------------------------------------");
				sb.AppendLine("Version:\t" + Assembly.GetExecutingAssembly().GetName().Version.ToString());
				if (VersionInternal != "") sb.AppendLine("Version Internal:\t" + VersionInternal);
				// This is the executable's last-write time in UTC, not the time of the call.
				sb.AppendLine("Timestamp:\t" + (new FileInfo(Process.GetCurrentProcess().MainModule.FileName)).LastWriteTimeUtc.ToShortDateString() + " " + (new FileInfo(Process.GetCurrentProcess().MainModule.FileName)).LastWriteTimeUtc.ToLongTimeString());
				// CRLF is first collapsed to LF and every LF then widened to CRLF, so mixed
				// endings such as "a\r\nb\nc" all end up as CRLF without producing "\r\r\n".
				if (context.Length > 0) sb.AppendLine("Context:\t" + context.Replace("\r\n", "\n").Replace("\n", "\r\n"));
				if (message.Length > 0) sb.AppendLine("Message:\t" + message.Replace("\r\n", "\n").Replace("\n", "\r\n"));
				if (ex != null) sb.AppendLine("Exception:\t" + ex.Message.Replace("\r\n", "\n").Replace("\n", "\r\n"));
				if (ex != null && ex.InnerException != null) sb.AppendLine("Inner Exception:\t" + ex.InnerException.Message.Replace("\r\n", "\n").Replace("\n", "\r\n"));
				if (ex != null)
				{
					sb.AppendLine("Stack Trace:");
					sb.AppendLine((ex.StackTrace ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n"));
					if (ex.InnerException != null)
					{
						sb.AppendLine("Stack Trace (inner):");
						sb.AppendLine((ex.InnerException.StackTrace ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n"));
					}
				}
				if (ShowDebugOutput) Trace.Write(sb.ToString() + "\n");
				File.AppendAllText(Error.ErrorPath, sb.ToString() + "\r\n");
            }
			catch (IOException ioe)
			{
				Console.WriteLine(ioe.Message);
			}
			catch (Exception exp) {
				Console.WriteLine("Problem writing to error log: " + exp.Message);
			}
        }
    }
}
