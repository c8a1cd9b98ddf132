/*
 * Pairs an agent with a distance and orders by distance ascending, so sorting a list of targets
 * puts the nearest first.
 */
using UnityEngine;

public class Target : System.IComparable<Target>
{
    public Agent m_agent;
    public float m_distance;   

    public Target(Agent _agent, float _distance)
    {
        m_agent = _agent;
        m_distance = _distance;

    }

    public int CompareTo(Target other)
    {
        if (this.m_distance < other.m_distance) return -1;
        else if (this.m_distance > other.m_distance) return 1;
        else
            return 0;
    }
}
