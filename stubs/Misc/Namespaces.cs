// Stand-in for the outside namespaces OMR and KG: the game names them in using lines (PopupOption.cs, PopupTowerUpgrade.cs)
// and use nothing from them but OMR's eLanguage, whose Korean value is the one the game stores (SystemLanguage.Korean).
namespace OMR
{
	public enum eLanguage { EL_KOREAN = 23 }
}

namespace KG
{
	internal static class KGNamespace { }
}
