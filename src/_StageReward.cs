/*
 * Rolls a stage's rewards from its subItem table into a list of ItemUserData. Entries with percent
 * under 100 share one weighted roll, in which at most one is chosen, and entries at 100 or more
 * are always granted. Nested tables are rolled through _SubReward.get_reward, and their counts are
 * multiplied.
 */
using System.Collections.Generic;

using CodeStage.AntiCheat.ObscuredTypes;

public struct _StageReward
{
    public int id;
    public string type;

    public List<_SubReward> subItem;       // for holiday box, a box&rune each with percent change
    public List<ItemUserData> get_reward()
    {
        // No table gives null rather than an empty list.
        if (subItem == null)
            return null;

        List<ItemUserData> _rewards = new List<ItemUserData>();

        float randValue = UnityEngine.Random.Range(0f, 99f);
        float sumValue = 0;
        bool finish = false;
        for (int i = 0; i < subItem.Count; i++)
        {
            _SubReward item = subItem[i];
            if (item.percent < 100)
            {
                if (finish)
                {
                    continue;
                }
                sumValue += item.percent;
                // Percents add up in list order. With 30 then 50 and a roll of 40, the first sum
                // of 30 misses and the second sum of 80 picks the second entry. A roll of 80 or
                // more picks none.
                if (randValue < sumValue)
                {
                    finish = true;
                    set_reward(ref _rewards, item);
                }
            }
            else
            {
                set_reward(ref _rewards, item);
            }
        }

        return _rewards;
    }

    public void set_reward(ref List<ItemUserData> _rewards, _SubReward item)
    {
        int _cnt = (int)item.count;
        if ((int)item.max > _cnt)
            _cnt = UnityEngine.Random.Range(_cnt, (int)item.max);

        if (item.subItem != null && item.subItem.Count > 0)
        {
            List<ItemUserData> subRewards = item.get_reward();
            for (int k = 0; k < subRewards.Count; k++)
            {
                ItemUserData itemTmp = subRewards[k];
                itemTmp.cnt *= _cnt;
                _rewards.Add(itemTmp);
            }
        }
        else
        {
            _rewards.Add(new ItemUserData(item.id, item.type, _cnt));
        }
    }
}
