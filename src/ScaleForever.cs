/*
 * After a random wait of 1–3 seconds, grows the scale by 1.5 and shrinks it back again forever,
 * each half cycle taking 1–1.5 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class ScaleForever : MonoBehaviour
{
    IEnumerator Start()
    {
        yield return new WaitForSeconds(Random.Range(1f, 3f));
        transform.DOScale(1.5f, Random.Range(1, 1.5f)).SetRelative().SetLoops(-1, LoopType.Yoyo);
    }
}
