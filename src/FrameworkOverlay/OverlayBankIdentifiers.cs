/*
 * Holds constant keys for the bank. These are currency names, the bank and conversion keys, and
 * the real-money label. The credits and undo currencies are registered with these values at
 * startup.
 */
using CoreFramework;
using CoreFramework.Json;
namespace FrameworkOverlay
{   
	public class OverlayBankIdentifiers
	{
		public const string k_currencyUndo = "Undo";
		public const string k_overlayBank = "OverlayBank";
		public const string k_realMoney = "RM";
		public const string k_keyConversion = "Conversion";
		public const string k_keyBank = "Bank";
		public const string k_currencyAP = "AP";
		public const string k_currencyCredits = "credits";
	}
}
