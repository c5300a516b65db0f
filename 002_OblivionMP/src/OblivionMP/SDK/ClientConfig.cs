using System.ComponentModel;
using System.Runtime.CompilerServices;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Mods;

namespace OblivionMP.SDK;

/// <summary>
/// Client configuration, persisted as <c>config.json</c> in the mod's directory.
/// </summary>
[ModConfig("config.json")]
public sealed class ClientConfig
{
	/// <summary>
	/// Whether the game's wait menu is hidden during a time skip. Applied at startup only; a change
	/// to the loaded value does not take effect until the client restarts.
	/// </summary>
	public bool HideWaitMenu { get; set; } = true;

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal static class Registration
	{
		private static bool _registered;
		[ModuleInitializer]
		public static void Register()
		{
			// Register is public, so the flag keeps a repeat call from declaring the config a
			// second time.
			if (_registered) return;
			_registered = true;
			// Uses the same file name as the ModConfig attribute on the class.
			ModConfigRegistry.Declare<ClientConfig>("config.json");
		}
	}
}
