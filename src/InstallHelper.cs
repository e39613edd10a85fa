namespace iMiniArchiver
{
	using System;
	using System.Windows.Forms;
	using System.Security;
	using System.Runtime.InteropServices;
	using Microsoft.Win32;
	using System.IO;
	using IWshRuntimeLibrary;

	internal class InstallHelper
	{
		[DllImport("shell32.dll", EntryPoint = "SHChangeNotify")]
		private static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

		/// <summary>
		/// Create Windows-Shortcut
		/// </summary>
		/// <param name="linkFile"></param>
		/// <returns></returns>
		public static bool CreateShortCut(string linkFile)
		{
			// Any failure is shown in a dialog and reported as false, never thrown.
			try
			{
				// create instance of WshShell 
				IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShellClass();

				// Get the main file of this application
				FileInfo file = new FileInfo(Application.ExecutablePath);

				// Create the Shortcut
				IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(linkFile);
				shortcut.TargetPath   = file.FullName;
				shortcut.WindowStyle  = 1;
				shortcut.Description  = "valdeVan Mini Archiver";
				shortcut.WorkingDirectory  = file.Directory.FullName;
				// Icon index 0, the first icon in the executable.
				shortcut.IconLocation = file.FullName + ", 0";
				shortcut.Save();
				return true;
			}
			catch(Exception ex)
			{
				ConnectionError dialog = new ConnectionError("Error while creating 'sent to'.", "Install Exception", ex, null);
				dialog.ShowDialog();
				return false;
			}
		}

		/// <summary>
		/// Get ShortcutTarget for a given Shortcut
		/// </summary>
		/// <param name="linkFile"></param>
		/// <returns>the target path, or null when the shortcut can't be read</returns>
		public static string GetShortCutTarget(string linkFile)
		{
			try
			{
				// CreateShortcut loads the shortcut when the file exists; nothing is saved, so
				// this only reads. Any failure returns null.
				IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShellClass();
			
				// Load the Shortcut
				IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(linkFile);

				return shortcut.TargetPath;
			}
			catch(Exception)
			{
				return null;
			}
		}
	

		/// <summary>
		/// Inserts the new extension into the registry
		/// </summary>
		/// <param name="Extension">Must look like ".extension" or "extension".  Must not be empty, the method will throw an argument exception</param>
		/// <param name="ProperName"> Typically something like company.application.version </param>
		/// <param name="ContentType"> May be empty ("") or null</param>
		/// <param name="FullName"> May be empty ("") or null</param>
		/// <param name="IconPath"> Path and/or Filename of the Icon, may be empty ("")</param>
		/// <param name="IconIndex"> Position index of the icon in the icon library referenced with IconName, if the referenced resource doesn't have multiple icons it should be set to 0</param>
		/// <param name="CommandsCaptions"> The Command verbs... eg. "open", "write" , "print" do not try to make it localizable</param>
		/// <param name="CommandsCommand"> The commands PATH, complete string, including the %1 if required</param>
		public static void CreateFileTypeAssociation(string Extension, string ProperName, string ContentType, string FullName, string IconPath, short IconIndex, string CommandsCaptions, string CommandsCommand)
		{
			// Removes the extension just in case
			try
			{
				// Clears earlier keys first. DeleteSubKeyTree throws ArgumentException for a
				// missing key, so a first install passes. ArgumentNullException derives from it,
				// so null arguments also pass this point.
				Remove(Extension, ProperName);
			}
			catch(ArgumentException){}

			// Check if the arguments are valid
			if(Extension == "" || ProperName == "")
				throw new ArgumentException();

			// Every failure below, including null arguments, surfaces as SecurityException.
			try
			{
				// Create the root extension
				RegistryKey Key = Registry.ClassesRoot.CreateSubKey(Extension);
				Key.SetValue("", ProperName);

				if(ContentType != null && ContentType != "") //prevents exception from being thrown
					Key.SetValue("Content Type", ContentType);

				Key.Close();

				// Create the ProperName - Type
				Key = Registry.ClassesRoot.CreateSubKey(ProperName);
				if(FullName != null) //prevents exception from being thrown
					Key.SetValue("", FullName);

				Key.Close();

				// Create the Type - Icon path
				if(IconPath != "")
				{
					Key = Registry.ClassesRoot.CreateSubKey(ProperName + "\\DefaultIcon");
					// Default value as path,index, e.g. app.exe,0.
					Key.SetValue("", IconPath + "," + IconIndex);
					Key.Close();
				}

				// Create the Type - Commands Shell
				RegistryKey verbKey = Registry.ClassesRoot.CreateSubKey(ProperName + "\\Shell\\" + CommandsCaptions);
				Key = verbKey.CreateSubKey("Command");
				// Closing the verb key does not affect the Command subkey handle written below.
				verbKey.Close();
				Key.SetValue("", CommandsCommand);
				Key.Close();

				NotifyOfChange();
			}
			catch
			{
				// Probably not enough rights
				throw new SecurityException();
			}
		}

		/// <summary>
		/// Notify Explorer of file type associate changes
		/// </summary>
		public static void NotifyOfChange()
		{
			SHChangeNotify(0x08000000, 0x2000,
				new IntPtr(0), new IntPtr(0));
		}

		/// <summary>
		/// Removes the file association to the extension
		/// </summary>
		/// <param name="Extension"> Example : ".txt" or "txt"; May not be empty neither null: the method will throw an ArgumentException</param>
		/// <param name="ProperName">Typically something like company.application.version</param>
		public static void Remove(string Extension, string ProperName)
		{
			if(Extension == null || ProperName == null)
				throw new ArgumentNullException();

			if(Extension == "" || ProperName == "")
				throw new ArgumentException();

			// Throws ArgumentException when a key is missing. The extension key is deleted first,
			// so in that case the ProperName key stays.
			Registry.ClassesRoot.DeleteSubKeyTree(Extension);
			Registry.ClassesRoot.DeleteSubKeyTree(ProperName);

			NotifyOfChange();
		}

	}
}
