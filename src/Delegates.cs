// Callback types the game's units, states and bullets pass around.

/// Agent.OnBuff / OnBuffUI: recomputes or shows the buffs on a unit.
public delegate void BuffDelegate(Agent _target);

/// KgState / KgStatePassive: called when a state finishes.
public delegate void CallbackDelegate();

/// HomingMissile: asked to find a new target; true keeps the missile flying.
public delegate bool CheckDelegate();

/// BltTrap: called when a trap is used up, so its owner frees the slot.
public delegate void RollbackDelegate();
