/*
 * Builds the detail panel for an orb upgrade, a single orb or a relic by instantiating row prefabs
 * under this transform. Each Populate method first destroys the rows in _elementsToClear from the
 * previous call, then sets the title and adds rows. Orb panels get a normal damage row, a critical
 * damage row and a description row; relic panels get only a description. An upgrade row shows
 * before and after values only when the after damage, plus any UnlimitedUpgrades bonus on the
 * before attack, is strictly higher; otherwise it shows the before value alone.
 */
using System.Collections.Generic;
using Battle.Attacks;
using Cruciball;
using Relics;
using TMPro;
using UnityEngine;
using I2.Loc;
using Battle;
using Battle.Pachinko.BallBehaviours;
using PeglinUI.PostBattle;

public class UpgradeDetailsManager : MonoBehaviour
{
    /// <summary>
    /// These three managers are passed to Attack.SoftInit before any damage value is read.
    /// </summary>
    [Header("SO References")]
    [SerializeField] private CruciballManager _cruciballManager;
    [SerializeField] private DeckManager _deckManager;
    [SerializeField] private RelicManager _relicManager;

    [Header("Existing Elements")]
    [SerializeField] private TMP_Text _orbTitle;

    /// <summary>
    /// Each Create method instantiates one of these and reads a specific row component from it.
    /// </summary>
    [Header("Prefabs")]
    [SerializeField] private GameObject _upgradeDetailsPrefab;
    [SerializeField] private GameObject _upgradeDetailsDmgIconPrefab;
    [SerializeField] private GameObject _upgradeDetailsDmgIconNoUpgrade;
    [SerializeField] private GameObject _upgradeDetailsNoUpgradePossible;
    [SerializeField] private GameObject _upgradeDetailsDescriptionPrefab;
    LocalizationParamsManager _localizationParamsManager;
    /// <summary>
    /// Rows made by the Create methods; the Populate methods destroy them and empty this list
    /// before adding new rows.
    /// </summary>
    List<Transform> _elementsToClear = new List<Transform>();

    const string attackString = "Menu/attack_label";
    const string critString = "Menu/critical_label";

    /// <summary>
    /// before is required; after may be null, which shows only the before values and description.
    /// </summary>
    public void PopulateUpgradeDetails(Attack before, Attack after)
    {
        // Clears battle parameters and soft-initialises before any damage is read; after gets the
        // same treatment further down.
        before.ClearBattleParameters();
        before.SoftInit(_deckManager, _relicManager, _cruciballManager);

        // Clear all info
        foreach (Transform element in _elementsToClear)
        {
            // Destroy takes effect at the end of the frame, so the old rows briefly coexist with
            // the new ones.
            Destroy(element.gameObject);
        }

        _elementsToClear.Clear();

        _orbTitle.text = before.Name;

        // Index 0 is the normal hit and 1 the critical hit, matching isCrit false and true. These
        // strings use the current culture, while the upgrade branch formats with InvariantCulture,
        // so 2.5 may read as 2,5 here.
        if (after == null)
        {
            // Only set before
            CreateSimpleIconDetails(false, before.GetModifiedDamagePerPeg(0).ToString(), before.GetDamageModMultiplier(0));
            CreateSimpleIconDetails(true, before.GetModifiedDamagePerPeg(1).ToString(), before.GetDamageModMultiplier(1));
            CreateDescription(before.Description);
            return;
        }

        after.ClearBattleParameters();
        after.SoftInit(_deckManager, _relicManager, _cruciballManager);

        float afterDamage = after.GetModifiedDamagePerPeg(0);
        float afterCrit = after.GetModifiedDamagePerPeg(1);

        // The bonus is read from the before attack and added on top of after's own values.
        // Example: before 3, after 3, damageIncrease 1 gives 4, so the upgrade row is shown.
        UnlimitedUpgrades unlimitedComponent = before.GetComponent<UnlimitedUpgrades>();
        if (unlimitedComponent != null)
        {
            afterDamage += unlimitedComponent.damageIncrease;
            afterCrit += unlimitedComponent.critIncrease;
        }

        // Normal Attack
        if (before.GetModifiedDamagePerPeg(0) < afterDamage)
        {
            CreateUpgradeIconDetails(false, before.GetModifiedDamagePerPeg(0).ToString(System.Globalization.CultureInfo.InvariantCulture), afterDamage.ToString(System.Globalization.CultureInfo.InvariantCulture), before.GetDamageModMultiplier(0), after.GetDamageModMultiplier(0));
        }
        else
        {
            CreateSimpleIconDetails(false, before.GetModifiedDamagePerPeg(0).ToString(System.Globalization.CultureInfo.InvariantCulture), before.GetDamageModMultiplier(0));
        }
        // Critical Attack
        if (before.GetModifiedDamagePerPeg(1) < afterCrit)
        {
            CreateUpgradeIconDetails(true, before.GetModifiedDamagePerPeg(1).ToString(System.Globalization.CultureInfo.InvariantCulture), afterCrit.ToString(System.Globalization.CultureInfo.InvariantCulture), before.GetDamageModMultiplier(1), after.GetDamageModMultiplier(1));
        }
        else
        {
            CreateSimpleIconDetails(true, before.GetModifiedDamagePerPeg(1).ToString(System.Globalization.CultureInfo.InvariantCulture), before.GetDamageModMultiplier(1));
        }
        // Both descriptions go into a single row.
        CreateDescription(before.Description, after.Description);
    }

    /// <summary>
    /// Shows one attack's damage rows with the multiplier fixed at 1 and its description in the
    /// after slot, leaving the before slot empty.
    /// </summary>
    public void PopulateSingleOrbDetails(Attack attack)
    {
        attack.ClearBattleParameters();
        attack.SoftInit(_deckManager, _relicManager, _cruciballManager);

        // Clear all info
        foreach (Transform element in _elementsToClear)
        {
            Destroy(element.gameObject);
        }

        _elementsToClear.Clear();

        attack.ClearBattleParameters(); // Need this here otherwise other script don't work for some reason

        _orbTitle.text = attack.Name;

        // Normal Damage
        CreateSimpleIconDetails(false, attack.GetModifiedDamagePerPeg(0).ToString(), 1f);
        // Critical Damage
        CreateSimpleIconDetails(true, attack.GetModifiedDamagePerPeg(1).ToString(), 1f);
        CreateDescription("", attack.Description);
    }

    /// <summary>
    /// Sets the deck-size heal parameter on this object's LocalizationParamsManager before
    /// translating the name; the description row sets the same parameter on itself.
    /// </summary>
    public void PopulateRelicDetails(Relic relic)
    {
        UpdateLocManager();
        _orbTitle.text = LocalizationManager.GetTranslation(relic.nameKey);

        // Clear all info
        foreach (Transform element in _elementsToClear)
        {
            Destroy(element.gameObject);
        }

        _elementsToClear.Clear();
        CreateDescriptionWithLocKey("", relic.descKey);
    }

    private void CreateUpgradeDetails(string title, string before, string after)
    {
        UpgradeDetails upgradeDetails = Instantiate(_upgradeDetailsPrefab, transform).GetComponent<UpgradeDetails>();
        // Get here to keep track of and remove existing details

        if (upgradeDetails != null)
        {
            upgradeDetails.Initialize(title, before, after, 1f, 1f);
            _elementsToClear.Add(upgradeDetails.transform);
        }
    }

    private void CreateSimpleDetails(string title, string stat, float modToBaseRatio = 1f)
    {
        UpgradeDetails upgradeDetails = Instantiate(_upgradeDetailsNoUpgradePossible, transform).GetComponent<UpgradeDetails>();
        // Get here to keep track of and remove existing details
        if (upgradeDetails != null)
        {
            upgradeDetails.Initialize(title, stat, "", modToBaseRatio);
            _elementsToClear.Add(upgradeDetails.transform);
        }
    }

    /// <summary>
    /// Plain damage row whose after text is empty.
    /// </summary>
    private void CreateSimpleIconDetails(bool isCrit, string stat, float modToBaseRatio = 1f)
    {
        UpgradeDetailsDamageIcon upgradeDetails = Instantiate(_upgradeDetailsDmgIconNoUpgrade, transform).GetComponent<UpgradeDetailsDamageIcon>();
        // Get here to keep track of and remove existing details

        if (upgradeDetails != null)
        {
            upgradeDetails.InitWithIcon(isCrit, stat, "", modToBaseRatio);
            _elementsToClear.Add(upgradeDetails.transform);
        }
    }

    // HANDLE DAMAGING
    private void CreateUpgradeIconDetails(bool isCrit, string before, string after, float beforeModToBaseRatio = 1f, float afterModToBaseRatio = 1f)
    {
        // Damage row carrying before and after values with a multiplier for each.
        UpgradeDetailsDamageIcon upgradeDetails = Instantiate(_upgradeDetailsDmgIconPrefab, transform).GetComponent<UpgradeDetailsDamageIcon>();
        // Get here to keep track of and remove existing details

        if (upgradeDetails != null)
        {
            upgradeDetails.InitWithIcon(isCrit, before, after, beforeModToBaseRatio, afterModToBaseRatio);
            _elementsToClear.Add(upgradeDetails.transform);
        }
    }

    /// <summary>
    /// Caches the component on first use, then fills the deck-size heal parameter with the current
    /// value as text.
    /// </summary>
    private void UpdateLocManager()
    {
        if (_localizationParamsManager == null) { _localizationParamsManager = GetComponent<LocalizationParamsManager>(); }
        _localizationParamsManager.SetParameterValue("DECK_SIZE_HEAL_TOTAL", RelicManager.GetDeckSizeHealValue().ToString());
    }

    // HANDLE DESCRIPTION
    private void CreateDescription(string beforeDesc, string afterDesc = "")
    {
        UpgradeDetailsDescription upgradeDetails = Instantiate(_upgradeDetailsDescriptionPrefab, transform).GetComponent<UpgradeDetailsDescription>();
        // Get here to keep track of and remove existing details

        if (upgradeDetails != null)
        {
            upgradeDetails.Initialize("", beforeDesc, afterDesc, 1f, 1f);
            _elementsToClear.Add(upgradeDetails.transform);
        }
    }

    // For Relics
    private void CreateDescriptionWithLocKey(string beforeLocKey, string afterLocKey = "")
    {
        UpgradeDetailsDescription upgradeDetails = Instantiate(_upgradeDetailsDescriptionPrefab, transform).GetComponent<UpgradeDetailsDescription>();
        // Get here to keep track of and remove existing details

        if (upgradeDetails != null)
        {
            // Set before InitializeWithLocKey, which receives localization keys rather than
            // finished text.
            upgradeDetails.UpdateLocalizationParameters("DECK_SIZE_HEAL_TOTAL", RelicManager.GetDeckSizeHealValue().ToString());
            upgradeDetails.InitializeWithLocKey("", beforeLocKey, afterLocKey, 1f, 1f);
            _elementsToClear.Add(upgradeDetails.transform);
        }
    }
}
