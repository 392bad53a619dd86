/*
 * Keeps the object only if it carries a Rigidbody, which is then removed, and gives its ObiRope
 * the scene's ObiSolver or a newly instantiated one.
 */
using Obi;
using UnityEngine;

public class RopeIniter : MonoBehaviour
{
    private void Awake()
    {
        var rigidbody = GetComponent<Rigidbody>();
        if (rigidbody)
        {
            Destroy(rigidbody);
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        var rope = GetComponent<ObiRope>();
        if (rope)
        {
            rope.Solver = FindObjectOfType<ObiSolver>() ?? Instantiate(Resources.Load<GameObject>("CableContainer")).GetComponent<ObiSolver>();
        }
    }
}
