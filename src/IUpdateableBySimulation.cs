using UnityEngine;

/// <summary>
/// An object that acts on the orb by itself (a pull, a ghost phase ...). The aim prediction marks
/// its copies as dummies and steps them by hand in its own physics scene.
/// </summary>
public interface IUpdateableBySimulation
{
    /// <summary>
    /// One simulation step, acting on the given physics scene.
    /// </summary>
    void DoUpdate(PhysicsScene2D physicsScene2D);

    /// <summary>
    /// Called on the prediction copies once the player has fired.
    /// </summary>
    void Disable();

    void SetDummy(bool value);
}
