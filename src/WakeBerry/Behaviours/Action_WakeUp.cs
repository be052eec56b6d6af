/*
 * Runs when the item is eaten and either wakes the eater or overheats them. If the eater is passed
 * out, or the item's own hunger restoration added to their status total would pass 0.99, RunAction
 * clears one status per pass until the afflictions no longer call for passing out. Each pass picks
 * the largest clearable status, and each status type has its own handling. Otherwise it grants
 * extra stamina and fills the Hot bar. Both paths then strip Drowsy, and a feeder can earn an
 * achievement. Cactus balls stuck to the eater are removed over several frames by the
 * DestroyStuckItems coroutine, which first takes network ownership of each one.
 */
using System.Collections;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;
using Peak.Afflictions;
using Plugin = WakeBerry.Plugin;
using Debug = UnityEngine.Debug;

namespace WakeBerry.Behaviours;

public class Action_WakeUp : ItemAction
{
    /// <summary>
    /// Extra stamina granted on the awake path. The Wakeberry prefab built in Plugin.LoadWakeberry
    /// overrides it with half of this default, 0.175.
    /// </summary>
    public float m_extraStamAmountIfAwake = 0.35f;
    public Affliction m_toGiveIfAwake;
    
    /// <summary>
    /// Amount subtracted from a status when it is cleared. At five times FULL_BAR, one subtraction
    /// takes off far more than a full bar.
    /// </summary>
    public const float FULL_HEAL = 5f;
    /// <summary>
    /// Size of one full status bar. It is used to fill Hot on the awake path and as the
    /// status-total ceiling in the achievement check.
    /// </summary>
    public const float FULL_BAR = 1f;

    public override void RunAction()
    {
        // Captured before any healing, so the achievement check at the end still knows whether the
        // eater began passed out.
        var startedPassedOut = character.data.passedOut;
        // feeder is only set when another character fed the item. It routes healing credit and the
        // achievement to that feeder's network owner.
        bool hasBeenFed = item.TryGetFeeder(out var feeder);
        
        // How much healing it provides?
        float hungerReplenish = 0;
        // Sums restorationAmount over every Action_RestoreHunger on this item, so several hunger
        // actions add up. With none, the sum stays 0.
        foreach(Action_RestoreHunger restoreHunger in item.gameObject.GetComponents<Action_RestoreHunger>())
        {
            hungerReplenish += restoreHunger.restorationAmount;
        }
        
        // Predicts a pass-out: statusSum 0.8 plus a restoration of 0.25 gives 1.05, which is above
        // 0.99, so the wake-up branch runs even though the character is still conscious.
        var mightPassedOut = character.refs.afflictions.statusSum + hungerReplenish > 0.99f;
        
        // THIS SHOULD WAKE YOU UP!!!
        if (character.data.passedOut || mightPassedOut)
        {
            Plugin.Log.LogInfo($"Waking up {character.characterName}...");
            
            // Each pass clears at most one status, so shouldPassOut is re-read after every clear
            // and the loop stops as soon as it is false.
            while (character.refs.afflictions.shouldPassOut)
            {
                // Find largest status (most painful)
                var largestStatusId = -1;
                // Starts below any real value, so the first positive status becomes the candidate.
                // The strict comparison below keeps the lower index on ties.
                var largestStatusIntensity = float.NegativeInfinity;
                for (var i = 0; i < character.refs.afflictions.currentStatuses.Length; i++)
                {
                    var status = character.refs.afflictions.currentStatuses[i];
                    
                    // Statuses at zero or below are not active and are never candidates.
                    if (status <= 0)
                    {
                        Plugin.Log.LogDebug($"Status {(CharacterAfflictions.STATUSTYPE) i} is not on {character.characterName}. Skipping...");
                        continue;
                    }

                    // Curse is skipped here, so it can never be picked.
                    if (i == (int)CharacterAfflictions.STATUSTYPE.Curse)
                    {
                        Plugin.Log.LogDebug($"Can't wake up from Status {(CharacterAfflictions.STATUSTYPE) i}. Skipping...");
                        continue;
                    }

                    switch (i)
                    {
                        // Weight is scaled way down so it's only cleared once nothing else is left.
                        case (int)CharacterAfflictions.STATUSTYPE.Weight:
                            // Weight 0.5 becomes 0.000005, so any other active status above that
                            // wins. Weight is chosen only when it is nearly alone.
                            status *= 0.00001f;
                            break;
                        // NEVER handle curse, it causes instant death
                        case (int)CharacterAfflictions.STATUSTYPE.Curse:
                            status = float.NegativeInfinity;
                            break;
                    }
                    
                    if (status > largestStatusIntensity)
                    {
                        largestStatusId = i;
                        largestStatusIntensity = status;
                    }
                }

                // No clearable status was found, for example when only Curse is active. Breaking
                // here keeps the while loop from spinning forever.
                if (largestStatusId == -1)
                {
                    Plugin.Log.LogWarning(
                        $"No largest status effect were found, yet {character.characterName} is STILL passed out. Something is wrong!");
                    break;
                }

                var largestStatus = (CharacterAfflictions.STATUSTYPE)largestStatusId;
                Plugin.Log.LogDebug($"Biggest status: {largestStatus} @ {largestStatusIntensity}");
                    
                // Clear the largest ailment, if any
                switch (largestStatus)
                {
                    case CharacterAfflictions.STATUSTYPE.Weight:
                        // Weight is not subtracted directly. Instead the carried character and
                        // then every held item are dropped, and the next pass re-reads
                        // shouldPassOut.
                        if (character.data.IsCarryingCharacter)
                        {
                            if (character.data.fullyPassedOut) // Just for debugging purpose
                            {
                                Plugin.Log.LogWarning($"{character.characterName} is FULLY passed out and carrying {character.data.carriedPlayer}, which should NOT happen! Dropping {character.data.carriedPlayer} anyway...");
                            }    
                            
                            character.DropCarriedCharacter(false);
                        }
                        Plugin.Log.LogWarning($"Weight is the biggest status. Dropping all items from {character.characterName}...");
                        character.refs.items.DropAllItems(true);
                        break;
                    // Thorns and poison
                    case CharacterAfflictions.STATUSTYPE.Injury:
                        // Only arrows are pulled out for Injury; the Thorns case removes the other
                        // kind.
                        foreach (ThornOnMe thorn in character.refs.afflictions.physicalThorns)
                        {
                            if (thorn.isArrow)
                            {
                                Plugin.Log.LogInfo($"Removing {thorn} from {character.characterName}...");
                                character.refs.afflictions.RemoveThorn(thorn);
                            }
                        }
                        character.refs.afflictions.SubtractStatus(largestStatus, Mathf.Abs(FULL_HEAL));
                        break;
                    case CharacterAfflictions.STATUSTYPE.Thorns:
                        foreach (ThornOnMe thorn in character.refs.afflictions.physicalThorns)
                        {
                            if (thorn.isThorn)
                            {
                                Plugin.Log.LogInfo($"Removing {thorn} from {character.characterName}...");
                                character.refs.afflictions.RemoveThorn(thorn);
                            }
                        }

                        // A coroutine starts for every stuck item in the game. DestroyStuckItems
                        // ignores items not stuck to this character and anything that is not a
                        // CactusBall.
                        foreach (StickyItemComponent stickyItemComponent in StickyItemComponent.ALL_STUCK_ITEMS)
                        {
                            StartCoroutine(DestroyStuckItems(stickyItemComponent));
                        }
                        character.refs.afflictions.SubtractStatus(largestStatus, Mathf.Abs(FULL_HEAL));
                        break;
                    case CharacterAfflictions.STATUSTYPE.Poison:
                        character.refs.afflictions.ClearPoisonAfflictions();
                        // Credit is the poison still recorded after ClearPoisonAfflictions, capped
                        // at FULL_HEAL and scaled to a percent: 0.42 gives 42.
                        int poisonHealedPercent = Mathf.RoundToInt(Mathf.Min(character.refs.afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Poison), Mathf.Abs(FULL_HEAL)) * 100f);
                        // A feeder gets friend-healing credit. When eaten without a feeder, the
                        // amount goes to the local stat instead.
                        if (hasBeenFed)
                        {
                            GameUtils.instance.IncrementFriendPoisonHealing(poisonHealedPercent, feeder!.photonView.Owner);
                        }
                        else
                        {
                            Zorro.Core.Singleton<AchievementManager>.Instance.IncrementSteamStat(STEAMSTATTYPE.CharactersHealedFromPoison, poisonHealedPercent);
                        }
                        Plugin.Log.LogInfo($"Removing {largestStatus} from {character.characterName}...");
                        character.refs.afflictions.SubtractStatus(largestStatus, Mathf.Abs(FULL_HEAL));
                        // Detaches at most one bug attached to this character, by interacting with
                        // the first match.
                        foreach ((Bugfix bug,Character sucker) in Bugfix.AllAttachedBugs)
                        {
                            if (sucker == character)
                            {
                                bug.Interact(character);
                                break;
                            }
                        }
                        break;
                    case CharacterAfflictions.STATUSTYPE.Hunger:
                        // Hunger healing is credited only when someone else fed the item.
                        // Otherwise nothing is recorded here.
                        if (hasBeenFed)
                        {
                            var hungerHealedPercent = Mathf.RoundToInt(Mathf.Min(character.refs.afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Hunger), Mathf.Abs(FULL_HEAL)) * 100f);
                            GameUtils.instance.IncrementFriendHealing(hungerHealedPercent, feeder!.photonView.Owner);
                        }
                        Plugin.Log.LogInfo($"Removing {largestStatus} from {character.characterName}...");
                        character.refs.afflictions.SubtractStatus(largestStatus, Mathf.Abs(FULL_HEAL));
                        break;
                    default:
                        Plugin.Log.LogInfo($"Removing {largestStatus} from {character.characterName}...");
                        character.refs.afflictions.SubtractStatus(largestStatus, Mathf.Abs(FULL_HEAL));
                        break;
                }
            }
        }
        else
        {
            Plugin.Log.LogInfo($"Burning up {character.characterName}...");
                
            // STILL IN GAME
            character.AddExtraStamina(m_extraStamAmountIfAwake); // Can't heal extra stam with such low amount during this point.
            // Adds a whole FULL_BAR of Hot in one step, after the extra stamina.
            character.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Hot, Mathf.Abs(FULL_BAR), false);
        }
        // Runs on both paths, so Drowsy is reduced by FULL_HEAL after every eat.
        character.refs.afflictions.SubtractStatus(CharacterAfflictions.STATUSTYPE.Drowsy, Mathf.Abs(FULL_HEAL));
        
        // All three must hold: the eater was passed out before eating, the status total ended at
        // or below one full bar, and someone else fed them.
        if (startedPassedOut && character.refs.afflictions.statusSum <= FULL_BAR && hasBeenFed)
        {
            GameUtils.instance.ThrowEmergencyPreparednessAchievement(feeder!.photonView.Owner);
        }
    }
    
    // Copied (and EDITED!) from another mod.
    private IEnumerator DestroyStuckItems(StickyItemComponent stuckItem)
    {
        // What the hell are Cactus Balls doing there lol?
        if (stuckItem.stuckToCharacter == character && stuckItem is CactusBall)
        {
            // PhotonNetwork.Destroy is called only once this client owns the view. With Fixed
            // ownership no request is made, and the item is left in place with a warning.
            if (stuckItem.photonView.OwnershipTransfer != OwnershipOption.Fixed)
            {
                if (!stuckItem.photonView.IsMine)
                {
                    // Ownership is requested, and the coroutine yields each frame until the view
                    // reports IsMine.
                    stuckItem.photonView.RequestOwnership();
                    yield return new WaitUntil(() => stuckItem.photonView.IsMine);
                }

                Plugin.Log.LogInfo($"Destroying {stuckItem} from {character.characterName}...");
                PhotonNetwork.Destroy(stuckItem.gameObject);
            }
            else
            {
                Plugin.Log.LogWarning($"Can't gain ownership of {stuckItem.name}. Ownership transfer is set to {stuckItem.photonView.OwnershipTransfer}");
            }
        }
    }
}
