/*
 * Creates, checks and converts run seeds, which are ten-digit strings. CreateNewRandomSeed borrows
 * Unity's global Random with a time-based state and then restores it. ConvertSeedFromSymbolsToInt
 * reads a seed as base 9 and recentres it around zero with a lazily cached offset.
 */
using System;
using UnityEngine;

namespace PeglinUtils
{
    public static class SeedUtils
    {
        public const int NUMBER_OF_SEED_SYMBOLS = 9;
        public const int NUMBER_OF_DIGITS_IN_SEED = 10;
        /// <summary>
        /// Zero means the offset has not been computed yet; it is filled in on the first
        /// conversion.
        /// </summary>
        private static int maxSeedValue = 0;

        // Called at the start of a new run to create the seed for that run
        public static string CreateNewRandomSeed(SecretSeedManager secretSeedManager)
        {
            // The global Random state is saved here and restored before returning, so creating a
            // seed leaves the game's random sequence unchanged.
            var initialState = UnityEngine.Random.state;
            UnityEngine.Random.InitState(int.Parse(((int)DateTime.Now.Ticks).ToString()));

            string newSeed = "";
            for(int i = 0; i < NUMBER_OF_DIGITS_IN_SEED; i++)
            {
                // Range with int bounds excludes the maximum, so each symbol is a digit from 0 to
                // 8.
                newSeed += UnityEngine.Random.Range(0, NUMBER_OF_SEED_SYMBOLS);
            }

            // Rerolls all ten symbols for as long as the manager reports the seed as secret.
            while (secretSeedManager.IsSecretSeed(newSeed))
            {
                newSeed = "";
                for (int i = 0; i < NUMBER_OF_DIGITS_IN_SEED; i++)
                {
                    newSeed += UnityEngine.Random.Range(0, NUMBER_OF_SEED_SYMBOLS);
                }
            }


            UnityEngine.Random.state = initialState;
            return newSeed;
        }

        public static System.Int32 ConvertSeedFromSymbolsToInt(string symbolSeed)
        {
            double tempSeed = 0;

            // Character i has place value 9^i, so the leftmost character is least significant:
            // "2100000000" gives 2 + 1×9 = 11 before the offset.
            for (int i = symbolSeed.Length - 1; i >= 0; i--)
            {
                double placeValue = Math.Pow(NUMBER_OF_SEED_SYMBOLS, i);
                int symbol = int.Parse(symbolSeed[i].ToString());
                tempSeed += symbol * placeValue;
            }

            if (maxSeedValue == 0)
            {
                SetMaxSeedValue();
            }

            // Subtracting (9^10 − 1) / 2 = 1743392200 shifts the range 0…3486784400 to
            // −1743392200…1743392200, which fits in an int.
            return (int)(tempSeed - maxSeedValue);
        }

        private static void SetMaxSeedValue()
        {
            maxSeedValue = (int)((Math.Pow(NUMBER_OF_SEED_SYMBOLS, NUMBER_OF_DIGITS_IN_SEED) - 1) / 2);
        }
        
        public static bool IsStringAValidSeed(string symbolSeed)
        {
            if (symbolSeed.Length != NUMBER_OF_DIGITS_IN_SEED)
            {
                return false;
            }

            foreach (char seedChar in symbolSeed)
            {
                int seedInt;
                if(!int.TryParse(seedChar.ToString(), out seedInt))
                {
                    return false;
                }

                // Each character must be a single digit from 1 to 9.
                if (seedInt > NUMBER_OF_SEED_SYMBOLS || seedInt < 1)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
