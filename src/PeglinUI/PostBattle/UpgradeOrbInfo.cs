/*
 * Builds the full ordered list of an orb's upgrade levels from one orb prefab. It walks
 * PreviousLevelPrefab back to the root and then NextLevelPrefab forward. currentLevel counts the
 * steps from the root to the given orb, and maxLevel is the index of the last level. Example: the
 * middle of a three-level chain gives currentLevel 1, list levels 0,1,2 and maxLevel 2.
 */
using System.Collections.Generic;
using Battle.Attacks;
using Battle.Pachinko.BallBehaviours;
using UnityEngine;

namespace PeglinUI.PostBattle
{

	public class UpgradeOrbInfo
	{
		public int currentLevel;

		public int maxLevel;

		public List<UpgradeOrbInfo.OrbData> orderedOrbUpgradesList = new List<UpgradeOrbInfo.OrbData>();

		/// <summary>
		/// The orb must carry an Attack component.
		/// </summary>
		public UpgradeOrbInfo(GameObject orb)
		{
			SetupOrbList(orb.GetComponent<Attack>());
		}

		private void SetupOrbList(Attack attack)
		{
			UnlimitedUpgrades component = attack.GetComponent<UnlimitedUpgrades>();
			if (attack.PreviousLevelPrefab == null)
			{
				this.currentLevel = 0;
				this.orderedOrbUpgradesList.Add(new UpgradeOrbInfo.OrbData(this.currentLevel, attack));
				this.CompileLevelUps(attack, this.currentLevel, attack);
			}
			else
			{
				UnityEngine.GameObject previousLevelPrefab = attack.PreviousLevelPrefab;
				Attack rootAttack = null;
				this.currentLevel = 0;
				// Counts steps back until it finds the prefab that has no previous level. That
				// prefab is the root.
				while (previousLevelPrefab != null)
				{
					this.currentLevel++;
					Attack previousLevelAttack = previousLevelPrefab.GetComponent<Attack>();
					if (previousLevelAttack.PreviousLevelPrefab == null)
					{
						rootAttack = previousLevelAttack;
						break;
					}
					previousLevelPrefab = previousLevelAttack.PreviousLevelPrefab;
				}
				this.orderedOrbUpgradesList.Add(new UpgradeOrbInfo.OrbData(0, rootAttack));
				this.CompileLevelUps(rootAttack, 0, attack);
			}
			this.orderedOrbUpgradesList.Sort(UpgradeOrbInfo.OrbData.LevelComparer);
			// The upgrade count is copied onto the UnlimitedUpgrades component of the
			// highest-level prefab.
			if (component != null)
			{
				this.orderedOrbUpgradesList[this.orderedOrbUpgradesList.Count - 1].attack.gameObject.GetComponent<UnlimitedUpgrades>().timesUpgraded = component.timesUpgraded;
			}
		}

		/// <summary>
		/// Numbers the entries from level upward and sets maxLevel to the last number. The entry
		/// whose Attack.Level equals the original orb's Level receives that orb's instance id.
		/// </summary>
		private void CompileLevelUps(Attack attack, int level, Attack originalAttack)
		{
			this.maxLevel = level;
			UnityEngine.GameObject nextLevelPrefab = attack.NextLevelPrefab;
			while (nextLevelPrefab != null)
			{
				this.maxLevel++;
				Attack component = nextLevelPrefab.GetComponent<Attack>();
				if (component.Level == originalAttack.Level)
				{
					component.CloneInstanceId(originalAttack);
				}
				UpgradeOrbInfo.OrbData orbData = new UpgradeOrbInfo.OrbData(++level, component);
				this.orderedOrbUpgradesList.Add(orbData);
				nextLevelPrefab = orbData.attack.NextLevelPrefab;
			}
		}

		public struct OrbData
		{
			public OrbData(int level, Attack attack)
			{
				this.level = level;
				this.attack = attack;
			}

			public int level;

			public Attack attack;

			/// <summary>
			/// Sorts by chain index, lowest first.
			/// </summary>
			public static IComparer<UpgradeOrbInfo.OrbData> LevelComparer { get; } = new UpgradeOrbInfo.OrbData.LevelRelationalComparer();

			private sealed class LevelRelationalComparer : IComparer<UpgradeOrbInfo.OrbData>
			{
				public int Compare(UpgradeOrbInfo.OrbData x, UpgradeOrbInfo.OrbData y)
				{
					return x.level.CompareTo(y.level);
				}
			}
		}
	}
}
