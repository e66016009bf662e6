/*
 * Names the conditions a scenario can require; the enum holds names only, so what each one tests
 * is decided wherever the value is read.
 */
namespace Data.Scenarios
{
    /// <summary>
    /// A condition that MapDataScenario.ValidatePreReqs checks before the scenario may be offered.
    /// </summary>
    public enum ScenarioPreReq
    {
        /// <summary>
        /// With no values given, the members run from 0 here to 29 at the last, in listed order, so
        /// inserting or moving one renumbers those after it.
        /// </summary>
        OneUpgradableOrb,
        TwoUpgradableOrbs,
        TwoUpgradableAndRemovableOrbs,
        OneOrMoreRemovableOrbs,
        OneOrMoreOrbs,
        TwoOrMoreOrbs,
        ThreeOrMoreOrbs,
        ThreeOrMoreRemovableOrbs,
        FiveOrMoreOrbs,
        TwoOrMoreStones,
        OneOrMoreUpgradeableStones,
        OneOrMoreOrbelisk,
        TenPlusDamage,
        LessThan35PercentHP,
        PreviousBossFightsAvailable,
        SecretTunnelAvailable,
        OneOrMoreLevelOneOrbs,
        OneOrMoreRemovableLevelOneOrbs,
        OneOrMoreLevelTwoOrbs,
        OneOrMoreLevelThreeOrbs,
        NoRelicPokerChip,
        NoRelicInfernalIngot,
        NoRelicCake,
        NoRelicSmelter,
        NoRelicIOU,
        RelicIOUHasValue,
        OneOrMoreGold,
        MoreThan1Gold,
        MoreThan30Gold,
        LessThan300Gold
    }
}
