// Stand-in for Unity's LayerMask (a bit mask of layers) and the project's fixed layer table.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        /// <summary>
        /// The project's layers by index: Unity's built-in ones and those the game's code names.
        /// PachinkoBall (13), PegCollider (15) and PachinkoBallTrigger(Ball) (18) match the numbers
        /// the code also sets directly; 17, 19 and 22 are used by number only and have no name here.
        /// </summary>
        private static readonly string[] LayerNames = CreateLayerNames();

        [SerializeField]
        private int m_Mask;

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask = default;
            mask.m_Mask = intVal;
            return mask;
        }

        /// <summary>
        /// The layer's index, or -1 for a name that is not a layer.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            for (int i = 0; i < LayerNames.Length; i++)
            {
                if (LayerNames[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The mask with the bit of every named layer set; unknown names are skipped.
        /// </summary>
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null)
            {
                throw new ArgumentNullException(nameof(layerNames));
            }
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }

        private static string[] CreateLayerNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            names[8] = "Obstacles";
            names[9] = "Bombs";
            names[13] = "PachinkoBall";
            names[15] = "PegCollider";
            names[18] = "PachinkoBallTrigger(Ball)";
            return names;
        }
    }
}
