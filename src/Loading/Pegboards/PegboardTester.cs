/*
 * Loads every TextAsset under the Addressables key "Pegboards", deserializes each one into
 * PegboardData and then shows the boards one at a time through PegLayoutLoader. Each board stays
 * for ten seconds or until Space is pressed, and the previous board is destroyed when the next one
 * appears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Peglin.OdinSerializer;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Loading.Pegboards
{
    public class PegboardTester : MonoBehaviour
    {
        public TextMeshProUGUI infoText;
        public PegLayoutLoader loader;
        public Transform parent;
        
        private List<PegboardParser.PegboardData> pegboards = new();
        private bool _isLoading = true;
        private float _timer;
        private int _currentIndex = 0;
        private GameObject _currentPegboard;

        private void Update()
        {
            if (_isLoading) return;
            // Stops after the last board, which then stays on screen.
            if (_currentIndex == pegboards.Count) return;

            if (Input.GetKeyDown(KeyCode.Space))
            {
                // Space zeroes the timer so the next board loads in this same frame.
                _timer = 0;
            }
            
            if (_timer > 0)
            {
                _timer-= Time.deltaTime;
                return;
            }

            Destroy(_currentPegboard);
            infoText.text = pegboards[_currentIndex].name;
            // The post-increment shows the current board and advances to the next. Because _timer
            // starts at 0, the first board appears as soon as loading ends.
            _currentPegboard = loader.LoadPegboard(pegboards[_currentIndex++], parent);
            _timer = _waitTime;
        }

        private float _waitTime = 10;
        
        private void OnEnable()
        {
            // ProcessPegboardAsset runs once per loaded asset, and Update waits on _isLoading
            // until the whole batch completes.
            var jomb = Addressables.LoadAssetsAsync<TextAsset>("Pegboards", ProcessPegboardAsset);
            jomb.Completed += (handle) =>
            {
                _isLoading = false;
            };
        }

        private void ProcessPegboardAsset(TextAsset obj)
        {
            PegboardParser.PegboardData data =
                SerializationUtility.DeserializeValue<PegboardParser.PegboardData>(new MemoryStream(obj.bytes),
                    DataFormat.Binary);
            
            pegboards.Add(data);
        }
    }
    
}
