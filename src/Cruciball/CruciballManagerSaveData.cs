/*
 * Run-scoped save record for the cruciball level and class. It is stored under the key
 * "CruciballManager" and marked for deletion when the run is lost.
 */
using UnityEngine;
using ToolBox.Serialization;
using Peglin.ClassSystem;

namespace Cruciball
{
    internal class CruciballManagerSaveData : SaveObjectData
    {
        public static readonly string KEY = "CruciballManager";

        [SerializeField]
        private int _cruciballLevel;
        /// <summary>
        /// The class is stored as its integer enum value and cast back by the Class property, so
        /// renumbering the Class enum changes what old saves load as.
        /// </summary>
        [SerializeField]
        private int _class;

        public override string Name
        {
            get
            {
                return CruciballManagerSaveData.KEY;
            }
        }

        public int CruciballLevel
        {
            get
            {
                return _cruciballLevel;
            }
        }
        
        public Class Class
        {
            get
            {
                return (Class)_class;
            }
        }

        public CruciballManagerSaveData(int level, Class cls) : base(deleteOnLose: true, saveType: DataSerializer.SaveType.RUN)
        {
            _cruciballLevel = level;
            _class = (int)cls;

        }
    }
}
