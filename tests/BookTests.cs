/*
 * Runs the game twice on one fresh data directory. The first run reads the monster book's pages
 * and taps the tower list's fourth entry. It then plays stage 1's first wave and opens the info of
 * a goblin it has met. The second run reads the item card's lock again from saved state. Carriage
 * returns are stripped so the asserted blocks, joined with \n, match on any platform.
 */
using Xunit;

public class BookTests
{
	[Fact]
	public void PagesFillFromTheDataAndAMonsterMetInPlayIsListedOpensItsInfoAndUnlocksItsPage()
	{
		string dir = Start.NewDataDir();
		string log = Start.Run(dir, "wait 8", "click PopupManager.on_add_popup popupBook", "click ItemCard.m_lock activeSelf",
			"click PopupBook.m_monsterName", "click PopupBook.m_monsterHp", "click PopupBook.m_towerName", "click PopupBook.m_towerInfo",
			"click PopupBook.on_click_tower_list SceneLobby/CanvasPopup/popupBook/TowerScroll/TowerList/3", "click PopupBook.m_towerName",
			"click PopupManager.on_close_all_popup",
			// stage 1's first wave: goblins
			"click SceneLobby.on_show_map_selected 1", "click PopupMapSelect.on_btn_play_level", "wait 5", "click ScenePlay.on_btn_start_wave true", "wait 6",
			"click NewMonList.m_curMonList Count", "click NewMonList.show_monster_info mon1", "click PopupOneMonInfo.m_nameMon",
			"click KgGameLogic.is_game_paused", "key Escape", "click KgGameLogic.is_game_paused", "click NewMonList.m_curMonList Count").Replace("\r", "");
		// A second run on the same directory: the lock reads False here against True above, so the
		// met monster's page was saved unlocked.
		string restart = Start.Run(dir, "wait 8", "click PopupManager.on_add_popup popupBook", "click ItemCard.m_lock activeSelf").Replace("\r", "");

		Assert.Contains("[start] ItemCard.m_lock -> True\n[start] PopupBook.m_monsterName -> Goblin\n[start] PopupBook.m_monsterHp -> 40\n"
			+ "[start] PopupBook.m_towerName -> Archer Post\n[start] PopupBook.m_towerInfo -> Damage 4 / every 0.8s\n[start] PopupBook.m_towerName -> Ranger Lodge\n", log);
		// Escape while the monster info is open unpauses the game, and the live monster list then
		// reads 0.
		Assert.Contains("[start] NewMonList.m_curMonList -> 1\n[start] PopupOneMonInfo.m_nameMon -> Goblin\n[start] KgGameLogic.is_game_paused -> True\n"
			+ "[start] KgGameLogic.is_game_paused -> False\n[start] NewMonList.m_curMonList -> 0\n", log);
		Assert.Contains("[start] ItemCard.m_lock -> False\n", restart);
	}
}
