/*
 * Holds a snapshot of one map node for the run save: the constructor captures the values
 * MapNode.SaveNode passes in, and the read-only properties hand them back to MapNode.LoadNode.
 */
using UnityEngine;
using ToolBox.Serialization;
using Map;

namespace Worldmap
{
    public class MapNodeSaveData : SaveObjectData
    {
        [SerializeField]
        private RoomType _roomType;

        [SerializeField]
        private RoomState _roomStatus;

        /// <summary>
        /// Name of the chosen map data, or null when none was set; LoadNode turns it back into an
        /// object.
        /// </summary>
        [SerializeField]
        private string _mapDataName;

        [SerializeField]
        private MapDataType _mapDataType;

        /// <summary>
        /// Holds the selected boss index, which is -1 when no boss was chosen.
        /// </summary>
        [SerializeField]
        private int _isSelectedBossIndex;

        [SerializeField]
        private string _name;

        [SerializeField]
        private SeededMapNodeSaveData _seededNodeSaveData;

        public RoomType RoomType
        {
            get { return _roomType; }
        }

        public RoomState RoomStatus
        {
            get { return _roomStatus; }
        }

        public MapDataType MapDataType
        {
            get { return _mapDataType; }
        }

        public string MapDataName
        {
            get { return _mapDataName; }
        }

        public int SelectedBossIndex
        {
            get { return _isSelectedBossIndex; }
        }

        /// <summary>
        /// The node's game object name, which SaveNode and LoadNode use as the save key.
        /// </summary>
        public override string Name
        {
            get { return _name; }
        }

        public SeededMapNodeSaveData seededNodeSaveData
        {
            get { return _seededNodeSaveData; }
        }

        /// <summary>
        /// Passes the RUN save type to the base, the same type LoadNode checks with HasKey.
        /// </summary>
        public MapNodeSaveData(string name, RoomType roomType, RoomState roomStatus, string mapData, MapDataType mapDataType, int isSelectedBossIndex, SeededMapNodeSaveData seededNodeSaveData) 
            : base(true, DataSerializer.SaveType.RUN)
        {
            _roomStatus = roomStatus;
            _roomType = roomType;
            _name = name;
            _mapDataName = mapData;
            _mapDataType = mapDataType;
            _isSelectedBossIndex = isSelectedBossIndex;
            _seededNodeSaveData = seededNodeSaveData;
        }
    }
}
