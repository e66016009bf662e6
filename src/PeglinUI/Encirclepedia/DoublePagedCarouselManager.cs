/*
 * Splits icons between two page objects by index parity: even indices go to pageOne and odd ones
 * to pageTwo.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeglinUI.Encirclepedia
{
    public class DoublePagedCarouselManager : MonoBehaviour
    {
        public int objectsPerPage = 9;
        public GameObject pageOne;
        public GameObject pageTwo;

        public void SetIcons(List<GameObject> icons)
        {
            for (int i = 0; i < icons.Count; i++)
            {
                GameObject page = i % 2 == 0 ? pageOne : pageTwo;
                icons[i].transform.parent = page.transform;
            }
            
        }
    }
}
