namespace Dyson
{
	static class Colony
	{
		/// The player's faction: team 1 in the level files and ColonyGame.CreateFactions
		public const int FACTION_HUMAN = 1;
	}
}
