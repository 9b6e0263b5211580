/*
 * Shows a ring of option icons around a fixed screen point for the selected game entity and sends
 * that entity the id of the option that is clicked. Reset lays out the icons and opens the menu.
 * Update closes it when the selection changes and handles clicks. Render draws a filled circle for
 * each option while the menu is open.
 */
using System;
using System.Collections.Generic;
using Jalromex;
using Jalromex.Maths;
using Jalromex.Drawing;

namespace Dyson {
	struct MenuItem {
		public Vector3f position;
		public int id;

		public MenuItem(Vector3f position, int id) {
			this.position = position;
			this.id = id;
		}
	}

	class Menu {
		public Vector3f Position = new Vector3f(70, 70, 0);
		private float mIconSize = 40;

		private bool mActive;
		private List<MenuItem> mOptions = new List<MenuItem>();

		private GameEntity mEntity;

		public Menu() {
		}

		/// <summary>
		/// Options are spaced evenly around a circle of radius 1.5 × icon size (60 at the default
		/// 40), starting at angle 0: four options sit π/2 apart. An empty array leaves the menu
		/// open with no items.
		/// </summary>
		public void Reset(GameEntity e, int[] options) {
			mEntity = e;
			mActive = true;
			mOptions.Clear();

			int numoptions = options.Length;

			double currentAngle = 0.0;
			double angleIncrement = (2.0 * Math.PI) / (double)(numoptions);

			for (int i = 0; i < numoptions; i++) {
				Vector3f position = this.Position + new Vector3f((float)currentAngle) * this.mIconSize * 1.5f;

				mOptions.Add(new MenuItem(position, options[i]));

				currentAngle += angleIncrement;
			}
		}

		public void Render(float scale) {
			if (!mActive) return;

			foreach (MenuItem item in mOptions) {
				Game.DrawSprite(Game.TextureIndex.CircleFill, item.position, mIconSize, 1.0f, new Jalromex.Core.ColorF(0,0,0,1));
			}
		}

		public bool Update(float time) {
			// The menu closes as soon as its entity is no longer the game's selected entity.
			if (mEntity == null || mEntity != Game.Instance.ColonyGame.SelectedEntity) {
				mEntity = null;
				mActive = false;
			}

			if (mActive) {
				Vector3f mousePos = new Vector3f(Game.Mouse.X, Game.Mouse.Y, 0);

				if (Game.Mouse.LButtonJustPressed) {
					foreach (MenuItem item in mOptions) {
						Vector3f difference = item.position - mousePos;

						// A click counts as a hit when it lands within one icon size of an item's
						// centre; the first matching item wins.
						if (difference.Length < mIconSize) {
							mEntity.MenuMessage(item.id);
							mActive = false;
							// Returning true tells the caller the click was used by the menu.
							return true;
						}
					}
				}
			}

			return false;
		}
	}
}
