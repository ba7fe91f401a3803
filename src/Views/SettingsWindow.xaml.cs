/*
 * Hosts five settings controls that edit an AppSettings instance and pushes every change straight
 * on to the owning MainWindow. RefreshData reloads that instance from the main window's current
 * settings and loads each control, with _isRefreshing suppressing change handling while it does.
 * Any SettingsChanged event then runs ApplyChangesAsync, which has each control write into
 * UpdatedSettings and hands the result to MainWindow.ApplyUpdatedSettings. Cache and database
 * buttons are re-raised as this window's own events. Thumbnail cleanup and bug reporting are
 * handled here instead: the first deletes old cached JPEG thumbnails after confirmation, the
 * second gathers system data via WMI into a mailto link.
 */
using SlideImageShow.Models;
using SlideImageShow.Services;
using SlideImageShow.Resources;
using SlideImageShow.Views.SettingsControls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;

namespace SlideImageShow.Views
{
	public partial class SettingsWindow : Window
	{
		/// <summary>
		/// The list order sets the order in which LoadSettings and ApplySettings reach the
		/// controls.
		/// </summary>
		private readonly List<ISettingsControl> _settingsControls;

		public AppSettings UpdatedSettings { get; private set; }

		public event Action? ChangeCachePathClicked;

		public event Action? ClearCacheClicked;

		public event Action? CleanupDbClicked;

		public SettingsWindow(AppSettings settings)
		{
			InitializeComponent();
			// UpdatedSettings is built from the passed settings rather than holding that instance,
			// so control edits land in this window's own object.
			UpdatedSettings = new(settings);
			_settingsControls = [
				BackgroundSettings,
				EffectsSettings,
				GridSettings,
				CacheDbSettings,
				SystemSettings
			];
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// RefreshData runs before the SettingsChanged handlers are attached, so the first load
			// triggers no apply.
			RefreshData();

			// Alle Controls verbinden
			BackgroundSettings.SettingsChanged += OnSettingsChanged;
			EffectsSettings.SettingsChanged += OnSettingsChanged;
			GridSettings.SettingsChanged += OnSettingsChanged;
			CacheDbSettings.SettingsChanged += OnSettingsChanged;
			SystemSettings.SettingsChanged += OnSettingsChanged;

			// The inner control's buttons are re-raised as this window's events, so callers
			// subscribe only to SettingsWindow.
			CacheDbSettings.ChangeCachePathClicked += () => ChangeCachePathClicked?.Invoke();
			CacheDbSettings.ClearCacheClicked += () => ClearCacheClicked?.Invoke();
			CacheDbSettings.CleanupDbClicked += () => CleanupDbClicked?.Invoke();

			SystemSettings.ThumbnailCleanupClicked += OnThumbnailCleanupClicked;
			SystemSettings.BugReportClicked += OnBugReportClicked;
		}

		private bool _isRefreshing;

		public void RefreshData()
		{
			// Immer vom aktuellen Stand des Hauptfensters ausgehen, nicht von der Kopie beim Öffnen.
			if (Owner is MainWindow main) UpdatedSettings.CopyFrom(main.CurrentSettings);
			// The flag is set while controls load, because LoadSettings can raise SettingsChanged.
			_isRefreshing = true;
			foreach (var control in _settingsControls)
			{
				control.LoadSettings(UpdatedSettings);
			}
			_isRefreshing = false;
		}

		private async void OnSettingsChanged()
		{
			if (_isRefreshing) return; // Beim Laden der Controls keine halb geladenen Werte zurückschreiben
			await ApplyChangesAsync();
		}

		private void OnThumbnailCleanupClicked(int retentionDays)
		{
			var confirmation = MessageBox.Show(this,
				$"Möchten Sie wirklich alle Vorschaubilder löschen, die älter als {retentionDays} Tage sind?\n\nDieser Vorgang kann nicht rückgängig gemacht werden, die Bilder werden bei Bedarf aber neu erstellt.",
				"Thumbnail-Cache bereinigen",
				MessageBoxButton.YesNo,
				MessageBoxImage.Warning);

			// Any answer other than Yes cancels without touching files.
			if (confirmation != MessageBoxResult.Yes)
			{
				return;
			}

			int deletedFilesCount = 0;
			try
			{
				var cacheFolder = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SlideImageShow", "ThumbCache"));
				if (!cacheFolder.Exists)
				{
					MessageBox.Show("Der Thumbnail-Cache-Ordner existiert nicht.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);
					return;
				}

				// For example, retentionDays 30 selects files created more than 30 days before
				// now. Both the cutoff and CreationTimeUtc are in UTC, so the comparison does not
				// depend on the time zone.
				DateTime cutoffDate = DateTime.UtcNow.AddDays(-retentionDays);

				// Only .jpg files directly in ThumbCache are considered; subfolders are not
				// searched.
				var filesToDelete = cacheFolder.GetFiles("*.jpg").Where(f => f.CreationTimeUtc < cutoffDate).ToList();

				foreach (var file in filesToDelete)
				{
					// A failed delete is logged and skipped, so the reported count includes only
					// files that were actually removed.
					try
					{
						file.Delete();
						deletedFilesCount++;
					}
					catch (Exception ex)
					{
						LogService.WriteTextMessage($"Fehler beim Löschen der Cache-Datei '{file.Name}': {ex.Message}");
					}
				}

				MessageBox.Show($"{deletedFilesCount} zwischengespeicherte Vorschaubilder wurden entfernt.", "Bereinigung abgeschlossen", MessageBoxButton.OK, MessageBoxImage.Information);
			}
			catch (Exception ex)
			{
				MessageBox.Show($"Ein Fehler ist bei der Bereinigung aufgetreten: {ex.Message}", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void OnBugReportClicked()
		{
			try
			{
				string developerEmail = "Ihre.Email@provider.example";
				string subject = Strings.BugReport_Subject;

				string appVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "N/A";
				string windowsVersion = GetWindowsVersion();
				string dotnetVersion = GetDotNetVersion();
				string cpuInfo = GetWmiProperty("Win32_Processor", "Name");
				string baseBoardInfo = $"{GetWmiProperty("Win32_BaseBoard", "Manufacturer")} {GetWmiProperty("Win32_BaseBoard", "Product")}";
				string ramInfo = GetRamInfo();
				string gpuInfo = GetWmiProperty("Win32_VideoController", "Name");

				string crashLogContent = Strings.BugReport_Body_NoCrashLog;
				string crashLogPath = LogService.CrashReportLogPath;
				// The crash log is copied in full when it exists; otherwise a localized
				// placeholder text is used.
				if (File.Exists(crashLogPath))
				{
					crashLogContent = File.ReadAllText(crashLogPath);
				}

				var bodyBuilder = new System.Text.StringBuilder();
				bodyBuilder.AppendLine(Strings.BugReport_Body_UserDescription);
				bodyBuilder.AppendLine("\n[Ihre Beschreibung hier...]\n");
				bodyBuilder.AppendLine(Strings.BugReport_Body_Instruction);
				bodyBuilder.AppendLine($"\n\n{Strings.BugReport_Body_SystemInfo}");
				bodyBuilder.AppendLine("----------------------------------");
				bodyBuilder.AppendLine($"App-Version: {appVersion}");
				bodyBuilder.AppendLine($"Windows: {windowsVersion}");
				bodyBuilder.AppendLine($".NET Runtime: {dotnetVersion}");
				bodyBuilder.AppendLine($"CPU: {cpuInfo}");
				bodyBuilder.AppendLine($"Mainboard: {baseBoardInfo}");
				bodyBuilder.AppendLine($"RAM: {ramInfo}");
				bodyBuilder.AppendLine($"Grafikkarte: {gpuInfo}");
				bodyBuilder.AppendLine("----------------------------------");
				bodyBuilder.AppendLine($"\n{Strings.BugReport_Body_CrashLogHeader}");
				bodyBuilder.AppendLine("----------------------------------");
				bodyBuilder.AppendLine(crashLogContent);
				bodyBuilder.AppendLine("----------------------------------");

				string completeBody = bodyBuilder.ToString();
				// Subject and body are escaped with EscapeDataString, so line breaks and
				// characters such as & in the log cannot break the mailto query.
				string mailtoUrl = $"mailto:{developerEmail}?subject={Uri.EscapeDataString(subject)}&body={Uri.EscapeDataString(completeBody)}";

				// UseShellExecute hands the mailto link to the system's default mail handler.
				Process.Start(new ProcessStartInfo(mailtoUrl) { UseShellExecute = true });
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, $"Fehler beim Erstellen des Bug-Reports: {ex.Message}", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private string GetWmiProperty(string wmiClass, string wmiProperty)
		{
			try
			{
				using var searcher = new ManagementObjectSearcher($"SELECT {wmiProperty} FROM {wmiClass}");
				using var results = searcher.Get();
				var managementObject = results.OfType<ManagementObject>().FirstOrDefault();
				// Only the first returned object is read. A missing object or property yields
				// "Nicht lesbar", and any exception yields the WMI-error text instead.
				return managementObject?[wmiProperty]?.ToString()?.Trim() ?? "Nicht lesbar";
			}
			catch
			{
				return "Nicht lesbar (WMI-Fehler)";
			}
		}

		private string GetRamInfo()
		{
			try
			{
				using var searcher = new ManagementObjectSearcher("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem");
				using var results = searcher.Get();
				var managementObject = results.OfType<ManagementObject>().FirstOrDefault();
				if (managementObject is not null)
				{
					if (ulong.TryParse(managementObject["TotalPhysicalMemory"]?.ToString(), out ulong totalMemoryBytes))
					{
						// For example, 17179869184 bytes divided by 1024³ gives 16.0, shown as "16
						// GB".
						double totalMemoryGb = totalMemoryBytes / (1024.0 * 1024 * 1024);
						return $"{Math.Round(totalMemoryGb)} GB";
					}
				}
				return "Nicht lesbar";
			}
			catch
			{
				return "Nicht lesbar (WMI-Fehler)";
			}
		}

		private string GetWindowsVersion()
		{
			try
			{
				// Caption and build number come from two separate WMI queries, and each falls back
				// to its own placeholder text.
				string caption = GetWmiProperty("Win32_OperatingSystem", "Caption");
				string buildNumber = GetWmiProperty("Win32_OperatingSystem", "BuildNumber");
				return $"{caption} (Build {buildNumber})";
			}
			catch
			{
				return "Nicht lesbar";
			}
		}

		private string GetDotNetVersion()
		{
			return RuntimeInformation.FrameworkDescription;
		}

		private async Task ApplyChangesAsync()
		{
			// Each control writes its part into the shared UpdatedSettings. Without a MainWindow
			// owner, the changes stay only in UpdatedSettings.
			foreach (var control in _settingsControls)
			{
				control.ApplySettings(UpdatedSettings);
			}

			if (Owner is MainWindow main)
				await main.ApplyUpdatedSettings(UpdatedSettings, isRestoring: false);
		}

		private async void SaveAndClose_Click(object sender, RoutedEventArgs e)
		{
			// Applying once more before closing sends the latest control values to the main
			// window.
			await ApplyChangesAsync();
			Close();
		}
	}
}
