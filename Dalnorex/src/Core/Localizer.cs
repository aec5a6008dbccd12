namespace Dalnorex.Core{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// An interface to the view model the user uses to manipulate and visualize the task.
	/// </summary>
	public interface LocalizerViewModel {
		/// <summary> Full path to the source file name. </summary>
		string GetSourceFilename();
		/// <summary> Path to project </summary>
		string GetProjectPath();
		/// <summary> Where things are exported to </summary>
		string GetExportPath();
		/// <summary> Gets languge name and marker </summary>
		Dictionary<string, string> GetLanguages();
		/// <summary> Gets platform name and marker </summary>
		Dictionary<string, string> GetPlatforms();
		/// <summary> Gets all the entries </summary>
		List<LocEntryAsStrings> GetEntries();
		/// <summary> Gets a single entry based on arguments </summary>
		string GetExportValue(LocEntryAsStrings rowEntry, string platform, string language, ExportOptions exportOptions = ExportOptions.None);
		/// <summary> Adds or modifies an entry </summary>
		void ModifyOrCreateEntry(string locId, string platform, Dictionary<string, string> localizations, string comment = "", string folder = "Root");
		/// <summary> Reloads folders </summary>
		void RefreshGUIFolders();
		/// <summary> Sends some form of message to windows </summary>
		object SendOutput(string message, bool isError = false);
		/// <summary> Gets the default language </summary>
		string GetDefaultLanguage_();
		/// <summary> Gets the default platform </summary>
		string GetDefaultPlatform_();
		/// <summary> Determines if the current data is saved or not. </summary>
		bool isSaved();
		/// <summary> Indicates busy state </summary>
		bool IsBusy { get; set; }
		/// <summary> Returns a list of exporters </summary>
		List<BaseConverter> GetExporters();
	};

	/// <summary>
	/// Flags enum, so options combine with bitwise OR, for example ChangedOnly | PrefixUnlocalized.
	/// </summary>
	[System.Flags]
	public enum ExportOptions {
		/// <summary> No special options </summary>
		None				= 0,
		/// <summary> Exports all parts of the file </summary>
		All					= 1 << 0,
		/// <summary> Exports only what changed </summary>
		ChangedOnly			= 1 << 1,
		/// <summary> Unlocalized text is prefixed </summary>
		PrefixUnlocalized	= 1 << 2
	}

	/// <summary>
	/// A basic converter for the Localizer.  It is the interface that a converter dll must have.
	/// </summary>
	[LocalizerConverter]
	public interface BaseConverter {
		/// <summary> Generates a list of string outputs </summary>
		List<string> OnExport(LocalizerViewModel viewModel);
		
		/// <summary> Gets the command line flag of this converter </summary>
		string GetCommandLineFlag();
	}
}
