/*
 * Adds and removes shell shortcuts for the installed application during the install and uninstall
 * phases. After install, installer context parameters decide whether a desktop shortcut is made
 * and supply a value appended to the arguments of a shortcut that targets a program in the system
 * folder. Each shortcut uses FontConstants.ProgramFilesAppFolder as its working directory. After
 * uninstall, the same paths are deleted where present, the settings file is rewritten with
 * FirstStart set to true, and the user may choose to run a hidden command.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Windows.Forms;
using a;

namespace App.FontData {
	[RunInstaller(true)]
	public partial class AppInstaller : Installer {
		public AppInstaller() {
			// This only creates the components container that Dispose releases later.
			InitializeComponent();
		}

		/// <summary>
		/// Context.Parameters returns null for a missing key, so the desktop shortcut is skipped
		/// unless the parameter equals DesktopShortcutOption(). The remaining four shortcuts are
		/// created unconditionally. If the version parameter is absent, the null concatenates as an
		/// empty string, so the task shortcut's arguments become just the prefix.
		/// </summary>
		protected override void OnAfterInstall(IDictionary e) {
			// デスクトップ上にショートカットを作成
			if (Context.Parameters[FontConstants.ResourceText21] == InstallerStrings.DesktopShortcutOption())
				FileUtilities.CreateShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), FontConstants.ResourceText23), Path.Combine(FontConstants.ProgramFilesAppFolder, FontConstants.ResourceText17), FontConstants.ResourceText27, FontConstants.ProgramFilesAppFolder, null, null);

			// スタートアップにアプリケーションを登録
			FileUtilities.CreateShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup), FontConstants.ResourceText24), Path.Combine(FontConstants.ProgramFilesAppFolder, FontConstants.ResourceText18), FontConstants.ResourceText28, FontConstants.ProgramFilesAppFolder, null, null);

			// アプリケーションパラメータからインストール情報を取得
			var pVersion = Context.Parameters[FontConstants.ResourceText22];

			// プログラム一覧>タスクスケジューラにタスクショートカットを作成
			FileUtilities.CreateShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), FontConstants.ResourceText27, FontConstants.ResourceText25), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), FontConstants.ResourceText19), FontConstants.ResourceText29, FontConstants.ProgramFilesAppFolder, InstallerStrings.SchedulerArgumentPrefix() + pVersion, Path.Combine(FontConstants.ProgramFilesAppFolder, FontConstants.ResourceText17));

			// プログラム一覧にアプリケーションショートカットを作成
			FileUtilities.CreateShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), FontConstants.ResourceText27, FontConstants.ResourceText23), Path.Combine(FontConstants.ProgramFilesAppFolder, FontConstants.ResourceText17), FontConstants.ResourceText27, FontConstants.ProgramFilesAppFolder, null, null);

			// プログラム一覧にアンインストールショートカットを作成
			FileUtilities.CreateShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), FontConstants.ResourceText27, FontConstants.ResourceText26), Path.Combine(FontConstants.ProgramFilesAppFolder, FontConstants.ResourceText20), FontConstants.ResourceText30, FontConstants.ProgramFilesAppFolder, null, null);
		}

		/// <summary>
		/// Each path deleted here is built the same way as in OnAfterInstall, so changing a
		/// shortcut name or folder there needs the same change here. The existence checks let
		/// uninstall proceed when the user has already removed a shortcut, or when the desktop one
		/// was never made.
		/// </summary>
		protected override void OnAfterUninstall(IDictionary e) {
			// ショートカットの削除（存在時）
			if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), FontConstants.ResourceText23))) File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), FontConstants.ResourceText23));
			// The settings file is kept rather than deleted and is only rewritten with FirstStart
			// set to true. When the file is absent, nothing is written.
			AppSettings lPrefs = null;
			if (File.Exists(AppSettings.SettingsFilePath)) {
				lPrefs = JsonFile.ReadJson<AppSettings>(AppSettings.SettingsFilePath);
				lPrefs.FirstStart = true;
				JsonFile.WriteJson<AppSettings>(lPrefs, AppSettings.SettingsFilePath);
			}
			if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup), FontConstants.ResourceText24))) File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup), FontConstants.ResourceText24));
			if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), FontConstants.ResourceText27, FontConstants.ResourceText23))) File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), FontConstants.ResourceText27, FontConstants.ResourceText23));
			if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), FontConstants.ResourceText27, FontConstants.ResourceText26))) File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), FontConstants.ResourceText27, FontConstants.ResourceText26));
			if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), FontConstants.ResourceText27, FontConstants.ResourceText25))) File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), FontConstants.ResourceText27, FontConstants.ResourceText25));
			// Button2 makes No the default, so pressing Enter skips the command.
			// DefaultDesktopOnly lets the box appear even though the installer has no owner
			// window.
			if (MessageBox.Show(FontConstants.ResourceText31, FontConstants.ResourceText27, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly) == System.Windows.Forms.DialogResult.Yes) {
				FileUtilities.LaunchHidden(InstallerStrings.DataCleanupCommand());
			}
		}

		/// <summary>
		/// Releases the designer container before the base Installer disposes.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
