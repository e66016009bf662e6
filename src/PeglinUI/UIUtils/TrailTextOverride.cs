/*
 * Holds an overrideLocString value, empty by default. Start does nothing.
 */
using UnityEngine;

namespace PeglinUI.UIUtils
{
	public class TrailTextOverride : MonoBehaviour
	{
		public string overrideLocString = "";

		void Start()
		{
		
		}
	}
}
