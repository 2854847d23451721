using UnityEngine;

public class BlockManager : MonoBehaviour
{
    // 1 once the pair has scored, or when it can never score.
    public int itemTag = 0;
    // 0 left, 1 right.
    public int itemSubType = 0;
    public float itemActionSpeed = 1f;
    // +1 or -1, never 0.
    public int itemActionDiretion = 1;
    public ParticleSystem scoreParticle;
    public BlockManager pairObject;
}
