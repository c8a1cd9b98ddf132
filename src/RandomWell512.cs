/// <summary>
/// Produces pseudo-random ulong values by XOR-and-shift mixing over a 16-word state ring; each call
/// rewrites two words, steps the index back one slot, and returns the second word it wrote.
/// </summary>
public class RandomWell512 {
    private int m_index = 0;
    private ulong[] m_state = new ulong[16];

    public ulong rand() {
        ulong a, b, c, d;
        a = m_state[m_index];
        c = m_state[(m_index + 13) & 15];
        b = a ^ c ^ (a << 16) ^ (c << 15);
        c = m_state[(m_index + 9) & 15];
        c ^= (c >> 11);
        a = m_state[m_index] = b ^ c;
        d = a ^ ((a << 5) & 0xDA442D20UL);
        m_index = (m_index + 15) & 15;
        a = m_state[m_index];
        m_state[m_index] = a ^ b ^ d ^ (a << 2) ^ (b << 18) ^ (c << 28);
        return m_state[m_index];
    }
}
