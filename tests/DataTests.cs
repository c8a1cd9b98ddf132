/*
 * Checks each data loader against the XML its encrypted file was packed from. One run reads the
 * collection counts and stage 1's life and gold. The expected values are counted from the source
 * XML, so the test follows data edits. Items are counted by distinct type and texts by distinct
 * id.
 */
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Xunit;

public class DataTests
{
	// The XML a data file was packed from (Resources/common/Data/src).
	static XDocument Src(string name, [CallerFilePath] string here = "") =>
		XDocument.Load(Path.Combine(Path.GetDirectoryName(here), "..", "Resources", "common", "Data", "src", name + ".xml"));

	[Fact]
	public void EveryLoaderReadsItsEncryptedFileAndLabelsShowTheLocalizedTexts()
	{
		// m_ments is read at 3.9 s, before the further 4 s wait. LoadScene start and a 0.1 s wait
		// come last, so the TranslateText label is read after that load.
		string log = Start.Run(Start.NewDataDir(), "wait 3.9", "click SceneLoading.m_ments Count", "wait 4",
			"click TowerInfoLoader.m_towers Count", "click FighterInfoLoader.m_fighters Count", "click ItemInfoLoader.m_items Count",
			"click UpgradeInfoLoader.m_upgradeTower Count", "click UpgradeInfoLoader.m_upgradeUnit Count", "click MapSelectInfoLoader.m_mapInfos Count",
			"click LocalTextLoader.m_localTexts Count", "click SceneLobby.on_show_map_selected 1", "click StageInfoLoader.m_stage nLife",
			"click StageInfoLoader.m_stage nGold", "click LocalTextLoader.get_string no_such_key",
			"click SceneManager.LoadScene start", "wait 0.1", "click TranslateText.m_text").Replace("\r", "");

		XElement level = Src("levelData_1").Descendants("level").First();
		var expected = new (string, object)[] {
			("SceneLoading.m_ments", Src("localText").Descendants("text").Count(t => ((string)t.Attribute("id")).StartsWith("loading_ment_"))),
			("TowerInfoLoader.m_towers", Src("towerData").Descendants("tower").Count()),
			("FighterInfoLoader.m_fighters", Src("monsterData").Descendants("fighter").Count()),
			("ItemInfoLoader.m_items", Src("itemData").Root.Elements("item").Select(i => (string)i.Attribute("type")).Distinct().Count()),
			("UpgradeInfoLoader.m_upgradeTower", Src("upgradeInfo").Root.Elements("upgradeTower").Count()),
			("UpgradeInfoLoader.m_upgradeUnit", Src("upgradeInfo").Root.Elements("upgradeUnit").Count()),
			("MapSelectInfoLoader.m_mapInfos", Src("levelDisplayInfo").Descendants("level").Count()),
			("LocalTextLoader.m_localTexts", Src("localText").Descendants("text").Select(t => (string)t.Attribute("id")).Distinct().Count()),
			("StageInfoLoader.m_stage", (string)level.Attribute("life")), ("StageInfoLoader.m_stage", (string)level.Attribute("gold")),
			// An unknown key gives an empty string; a TranslateText label shows its key's text.
			("LocalTextLoader.get_string", ""), ("TranslateText.m_text", "Gems") };
		// A trailing \n is added to the log so a value on its final line still matches. The two
		// StageInfoLoader.m_stage entries each match their own line.
		foreach (var (member, value) in expected) Assert.Contains("[start] " + member + " -> " + value + "\n", log + "\n");
	}
}
