/*
 * Holds a reward value and, on button press, passes its object to the game logic's farm gold
 * handler.
 */
using UnityEngine;

public class FarmGold : MonoBehaviour {
    [HideInInspector]
    public bool m_received = false;
    public int m_reward = 10;

    void Start() {

    }

    public void on_btn_gain_gold() {
        KgGameLogic.instance().add_gold_from_farm(gameObject);
    }
}
