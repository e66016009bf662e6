/*
 * Declares an empty class with no fields or methods.
 */
using UnityEngine;

namespace Achievements
{
    public class AchievementUnlockerProvider
    {
    }
}
