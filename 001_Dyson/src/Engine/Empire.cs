/*
 * Groups asteroids by owning faction. UpdateAsteroidLists empties every empire's list, then walks
 * the game's asteroid list once and appends each asteroid to the empire at the array index equal
 * to its Owner, so each Owner must be a valid index into the array passed in. The static
 * ColonyGame setter must be assigned before this runs.
 */
using Jalromex.Core;
using Jalromex.Drawing;

using System.Collections.Generic;

namespace Dyson
{
    class Empire
    {
        public bool Defeated; //dead?
        protected static ColonyGame mGame;
        public int Owner; 
        public int NumSeedlings; //numpop of seedling forms
        protected List<Asteroid> mAsteroids = new List<Asteroid>();
        public static ColonyGame ColonyGame { set { mGame = value; } }
        public List<Asteroid> Asteroids { get { return mAsteroids; } }

        public void ClearList() { mAsteroids.Clear(); }
        public void AddAsteroid(Asteroid a) { mAsteroids.Add(a); }
        public static void UpdateAsteroidLists(Empire[] empires)
        {
            int factions = Dyson.ColonyGame.NumFactions;
            for (int i = 0; i < empires.Length; i++)
            {
                empires[i].ClearList();
            }
            for (int i = 0; i < mGame.Asteroids.Count; i++)
            {
                empires[mGame.Asteroids[i].Owner].AddAsteroid(mGame.Asteroids[i]);
            }
        }
    }
}
