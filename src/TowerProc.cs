// TowerProc is the name Agent gives the towers' type when it asks for their kind (TowerProc.eTowerType).
// The towers are Agents, and so KgUnits, and the kinds live once in KgUnit.eTowerType, so TowerProc
// names KgUnit itself: TowerProc.eTowerType and KgUnit.eTowerType are one enum.
global using TowerProc = KgUnit;
