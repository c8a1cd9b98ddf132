/*
 * One run turns sound and music off, then closes popups with Escape until the quit confirmation
 * opens, and quits. A second run on the same directory checks that both settings were saved. It
 * also checks that turning sound back on plays the click.
 */
using Xunit;

public class OptionTests
{
	[Fact]
	public void SoundAndMusicTogglesAreSavedAndObeyedPopupsCloseInOrderAndTheQuitConfirmationQuits()
	{
		string dir = Start.NewDataDir();
		string log = Start.Run(dir, "wait 8", "click PopupManager.on_add_popup popupOption", "click PopupOption.on_btn_toggle_sound False",
			// the toggle's own click sound is not played with sound off
			"click SoundPool.is_playing_audio ui_memu_click2", "click PopupOption.on_btn_toggle_music False",
			"click PopupManager.on_add_popup popupItemInfo", "click PopupManager.curPopup", "key Escape", "click PopupManager.curPopup",
			"key Escape", "click PopupManager.curPopup", "key Escape", "click PopupQuit.isActiveAndEnabled", "click PopupQuit.on_btn_quit", "click Globals.soundOn").Replace("\r", "");
		string restart = Start.Run(dir, "wait 8", "click Globals.musicOn", "click PopupManager.on_add_popup popupOption", "click PopupOption.m_btnToggleSound isOn",
			"click PopupOption.on_btn_toggle_sound True", "click SoundPool.is_playing_audio ui_memu_click2").Replace("\r", "");

		// Three Escapes: item info closes back to the option popup, then to no popup, and the
		// third opens the quit confirmation.
		Assert.Contains("[start] SoundPool.is_playing_audio -> False\n[start] PopupManager.curPopup -> popupItemInfo (GameObject)\n"
			+ "[start] PopupManager.curPopup -> popupOption (GameObject)\n[start] PopupManager.curPopup -> \n[start] PopupQuit.isActiveAndEnabled -> True\n", log);
		// the quit ends the run: nothing after it
		Assert.EndsWith("[Quit]\n", log);
		Assert.Contains("[start] Globals.musicOn -> False\n[start] PopupOption.m_btnToggleSound -> False\n[start] SoundPool.is_playing_audio -> True\n", restart);
	}
}
