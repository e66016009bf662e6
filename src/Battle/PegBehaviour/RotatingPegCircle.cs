using System.Collections.Generic;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class RotatingPegCircle : NonDummyPegboardBehaviour
    {
        public GameObject pegPrefab;

        public int numPegs = 15;
        public float radius = 1f;
        public float rotateSpeed = 1f;
        
        private List<Peg> _pegs;
        private List<Bomb> _bombs;

        private void Start()
        {
            if (!isDummy)
            {
                CreatePegs();
            }
        }

        private void FixedUpdate()
        {
            // Rotates the parent, so the pegs created as children move with it.
            transform.Rotate(0, 0, rotateSpeed * Time.deltaTime);
        }

        /**
         * If pegs are placed on top of each other, we run the chance of the last spawned peg
         * deleting the peg below it on luck orb.
         */
        private void CreatePegs()
        {
            bool bombPresent = false;
            _pegs = new List<Peg>();
            _bombs = new List<Bomb>();
            
            for (int i = 0; i < numPegs; i++)
            {
                // Evenly spaced angles. With 15 pegs the step is 24°, and the first peg sits
                // straight up at (0, radius).
                float angle = ((float)i / numPegs) * 2f * Mathf.PI;

                float x = Mathf.Sin(angle) * radius;
                float y = Mathf.Cos(angle) * radius;

                GameObject newPeg = Instantiate(pegPrefab, transform);
                newPeg.transform.localPosition = new Vector3(x, y, 0);
                
                if (newPeg.GetComponent<Bomb>() == null)
                {
                    _pegs.Add(newPeg.GetComponent<Peg>());
                }
                else
                {
                    _bombs.Add(newPeg.GetComponent<Bomb>());
                    bombPresent = true;
                }
            }
            
            //Not happy about this, but I don't want to handle which orb to add pegs to from here
            if (Application.IsPlaying(gameObject))
            {
                BattleController battleController = GameObject.FindWithTag("GameController")?.GetComponent<BattleController>();
                //Could technically never find battle controller, Solution to this is something like Manager Locator
                if (battleController != null)
                {
                    // Bombs and pegs are registered as alternatives: when any bomb exists, only
                    // the bombs are added.
                    if (bombPresent)
                    {
                        battleController.AddBombs(_bombs);

                    }
                    else
                    {
                        battleController.AddPegs(_pegs);
                    }
                }
            }
        }
    }
}
