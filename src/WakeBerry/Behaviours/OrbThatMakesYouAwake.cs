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
            Vector3 vector = Character.localCharacter.Center - orb.transform.position;
            if (vector.magnitude <= maxDistance)
            {
                Plane[] planes = GeometryUtility.CalculateFrustumPlanes(MainCamera.instance.cam);
                if (GeometryUtility.TestPlanesAABB(planes, new Bounds(orb.transform.position, Vector3.one * 0.5f)))
                {
                    float num = Vector3.Angle(-MainCamera.instance.cam.transform.forward, vector);
                    float t = Mathf.InverseLerp(maxDistance, 2f, vector.magnitude);
                    float num2 = Mathf.Lerp(10f, 110f, t);
                    float t2 = Mathf.InverseLerp(num2, num2 / 2f, num);
                    float num3 = Mathf.Lerp(minHotPerTick, maxHotPerTick, Mathf.Min(t, t2));
                    Character.localCharacter.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Hot, num3);
                    Character.localCharacter.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Drowsy, -num3);
                    particle.Play();
                }
            }
        }
    }
}
