/*
 * Sits on the Wakeberry plant and warms the local player who looks at it. LateUpdate ties the
 * orb's animation and ambient particles to whether the fake berry is still active, and pins the
 * berry's local pose every frame. Tick only works when the Friendliness run setting is nonzero.
 * UpdateHot then adds Hot and removes the same amount of Drowsy, scaled by how close the player is
 * and how directly the camera faces the orb. Plugin.LoadWakeberry fills its fields from the game's
 * sleepy orb.
 */
using UnityEngine;
using Zorro.Core;
// INTERNALIZE THESE CLASSES BECAUSE THEY HAVE PRIVATE METHODS WE NEED
[assembly: System.Runtime.CompilerServices.IgnoresAccessChecksTo("Assembly-CSharp")]

namespace WakeBerry.Behaviours;

// Probably should code it from scratch...
public class OrbThatMakesYouAwake : MonoBehaviour
{
    public Transform orb;
    public float maxDistance;
    public float minHotPerSecond;
    public float maxHotPerSecond;
    public float minHotPerTick;
    public float maxHotPerTick;
    public ParticleSystem particle;
    public Animator anim;
    public ParticleSystem ambientParticles;
    public float animSpeed = 1f;
    public FakeItem fakeBerry;

    public void Start()
    {
        anim.speed = this.animSpeed;
    }
    
    public void Tick()
    {
        if (RunSettings.GetValue(RunSettings.SETTINGTYPE.Friendliness) != 0)
        {
            UpdateHot();
        }
    }

    public void LateUpdate()
    {
        if (fakeBerry && fakeBerry.gameObject.activeInHierarchy)
        {
            anim.speed = this.animSpeed;
            ambientParticles.gameObject.SetActive(true);
            fakeBerry.transform.localPosition = new Vector3(-0.013f, -0.22f, 0.008f);
            fakeBerry.transform.localEulerAngles = Vector3.zero;
        }
        else
        {
            anim.speed = 0;
            ambientParticles.gameObject.SetActive(false);
        }
    }

    public void UpdateHot(bool debug = false)
    {
        if (base.enabled && fakeBerry && fakeBerry.gameObject.activeInHierarchy && Character.localCharacter.UnityObjectExists<Character>() && Character.localCharacter.data.fullyConscious)
        {
            Vector3 toCharacter = Character.localCharacter.Center - orb.transform.position;
            if (toCharacter.magnitude <= maxDistance)
            {
                // The orb's 0.5-unit box must be inside the camera frustum, not merely within
                // maxDistance.
                Plane[] planes = GeometryUtility.CalculateFrustumPlanes(MainCamera.instance.cam);
                if (GeometryUtility.TestPlanesAABB(planes, new Bounds(orb.transform.position, Vector3.one * 0.5f)))
                {
                    // The angle is 0 when the camera looks straight at the orb, because the
                    // camera's backward direction then points from the orb toward the character.
                    float lookAngle = Vector3.Angle(-MainCamera.instance.cam.transform.forward, toCharacter);
                    // Example: maxDistance 12 at distance 7 gives closeness 0.5 and maxLookAngle
                    // 60. A 45-degree look gives lookFactor 0.5, so hotAmount lands midway between
                    // min and max. Past 60 degrees it drops to minHotPerTick.
                    float closeness = Mathf.InverseLerp(maxDistance, 2f, toCharacter.magnitude);
                    float maxLookAngle = Mathf.Lerp(10f, 110f, closeness);
                    float lookFactor = Mathf.InverseLerp(maxLookAngle, maxLookAngle / 2f, lookAngle);
                    float hotAmount = Mathf.Lerp(minHotPerTick, maxHotPerTick, Mathf.Min(closeness, lookFactor));
                    Character.localCharacter.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Hot, hotAmount);
                    Character.localCharacter.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Drowsy, -hotAmount);
                    particle.Play();
                }
            }
        }
    }
}
