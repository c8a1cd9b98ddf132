/*
 * Linear congruential generator: each rand() call replaces the state with (state × m + k) mod p
 * and returns it.
 */
using UnityEngine;

public class RandomDewdney {
    int m_start;
    uint m_m;
    uint m_k;
    uint m_p;
    
    public RandomDewdney(){ }

    public void init(int nStart, uint nM, uint nK, uint nP = 1000000){
        m_start = nStart;
        m_m = nM;
        m_k = nK;
        // An even increment becomes odd, e.g. 4 becomes 5.
        if(nK %2 == 0){
            m_k += 1;
        }
        m_p = nP;
    }

    public int rand(){
        // For example, state 1, m 3, k 5 and p 1000000 give 8.
        m_start = (int)((m_start * (long)m_m + (long)m_k) % (long)m_p);
        return m_start;
    }
    
}
