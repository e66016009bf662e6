using System.Collections;
using System.Collections.Generic;
using Battle.PegBehaviour;
using UnityEngine;
using MoreMountains.Tools;
using PeglinUtils;

//The idea was to make it so Paintings can only power the pegs that are in the section of the board they are directly in.
//Painting A has section 0 (leftmost), B has 1, etc.
public class PaintingBoardSection : NonDummyPegboardBehaviour
{
  /// <summary>
  /// Collects the regular pegs that lie inside sectionCollider, for the painting in the matching
  /// slot.
  /// </summary>
  [Tooltip("Used to determin what painting gets this section of pegs. Increasing index numbers are givento paintings from left to right on the battlefield.")]
  public int forPaintingInSlotNumber;

  public BoxCollider2D sectionCollider;

  private List<RegularPeg> _section = null;

  /// <summary>
  /// Stays null on dummy boards and until the end of the first frame on real ones.
  /// </summary>
  public List<RegularPeg> section{get{return _section;}}

  IEnumerator Start()
  {
    if(!isDummy)
    {
      yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;//Needs to be at end of frame because lots of colliders could be disabling/enabling at this time
      _section = FindPegsInSection();
    }
  }

  List<RegularPeg> FindPegsInSection()
  {
    ContactFilter2D _contactFilter;
    _contactFilter = new ContactFilter2D();
    // No filter, so triggers and every layer are included.
    _contactFilter.NoFilter();
    List<Collider2D> results = new List<Collider2D>();
    sectionCollider.OverlapCollider(_contactFilter, results);
    List<RegularPeg> pegs = new List<RegularPeg>();
    foreach(Collider2D collider in results)
    {
      RegularPeg peg = collider.GetComponent<RegularPeg>();
      // A peg with several colliders would appear more than once in the results, so duplicates are
      // skipped.
      if(peg != null && !pegs.Contains(peg))
      {
        pegs.Add(peg);
      }
    }
    return pegs;
  }
}
