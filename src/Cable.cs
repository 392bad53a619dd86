/*
 * Builds a simulated cable between two plug transforms: CreateCable spawns the prefab under one
 * shared solver, and Start runs the ResetCable coroutine once both ends are set. ResetCable lays
 * out spline control points in the rope's local space. For manual cables the middle comes from the
 * Pathfinder search, which may first run UnblockSockets and then search again; otherwise it is a
 * short fixed bend. It then sizes the rope's particles from thickness, particle count and target
 * length, adds the rope to the solver, pins both ends with particle handles and eases the rope to
 * its target length. The prefab, the solver and the phase counter are static and shared by every
 * cable.
 */
using Obi;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Cable : MonoBehaviour
{
    /// <summary>
    /// Loaded from Resources on the first CreateCable call and reused after that.
    /// </summary>
    private static GameObject cablePrefab;
    /// <summary>
    /// Shared by every cable; found in the scene or created from a container prefab once, then
    /// kept.
    /// </summary>
    private static ObiSolver solver;
    /// <summary>
    /// Incremented for each cable that joins the solver, so each such cable's particles get a phase
    /// one higher than the previous such cable's.
    /// </summary>
    private static int phase = 1;
    /// <summary>
    /// Step size of the path search in world units, and also the radius of its free-space sphere
    /// checks.
    /// </summary>
    private static float pathfindResolution = 0.01f;
    /// <summary>
    /// Maximum number of passes over both plugs and all search axes before Pathfinder gives up.
    /// </summary>
    private static int pathfindLimit = 100;

    private ObiRope rope;
    private ObiCurve path;
    private ObiRopeCursor cursor;
    private Transform startPoint;
    private Transform endPoint;
    /// <summary>
    /// Together with thickness and length this sets the rope resolution in ResetCable.
    /// </summary>
    private int particleCount = 70;
    private float thickness = 0.003f;
    /// <summary>
    /// Target rest length that the cursor sets at the end of ResetCable.
    /// </summary>
    private float length = 1;
    private ObiParticleHandle startHandle;
    private ObiParticleHandle endHandle;
    /// <summary>
    /// Set by CreateCable; when true the middle of the path comes from Pathfinder instead of a
    /// fixed bend.
    /// </summary>
    private bool manual;
    /// <summary>
    /// Filled by Pathfinder with world-space points when a connection is found; if none is found it
    /// keeps its previous value, and a null value makes ResetCable use a straight start-to-end
    /// middle.
    /// </summary>
    private Vector3[] manualPath;
    /// <summary>
    /// Set by Pathfinder when one plug's search runs out of free steps; ResetCable then runs
    /// UnblockSockets and searches once more.
    /// </summary>
    private bool blockedSocket;
    /// <summary>
    /// Held in a field rather than locally so the collider objects can still be reached if the
    /// sweep coroutine stops early.
    /// </summary>
    private GameObject[] clones;
    /// <summary>
    /// Reused between shrink steps; 100 steps of 0.005 s real time make the shrink last at least
    /// half a second.
    /// </summary>
    private WaitForSecondsRealtime shrinkCableWait = new WaitForSecondsRealtime(0.005f);

    private void Start()
    {
        rope = GetComponent<ObiRope>();
        path = GetComponent<ObiCurve>();
        cursor = GetComponent<ObiRopeCursor>();

        // Start runs after CreateCable has returned and assigned both endpoints, so the check sees
        // them; a cable with a null end never builds.
        if (startPoint != null && endPoint != null) StartCoroutine(ResetCable());
    }

    /// <summary>
    /// Returns the Cable component of a new, hidden cable parented to the shared solver; the rope
    /// is built later from Start, so callers get the object before it has any particles.
    /// </summary>
    public static Cable CreateCable(Transform startPoint, Transform endPoint, bool manual = false)
    {
        if (cablePrefab == null) cablePrefab = Resources.Load<GameObject>("Cable");
        if (solver == null)
        {
            solver = FindObjectOfType<ObiSolver>();
            if (solver == null)
            {
                solver = Instantiate(Resources.Load<GameObject>("CableContainer")).GetComponent<ObiSolver>();
            }
            // In headless mode the solver is disabled, matching ResetCable stopping before any
            // physics setup.
            if (GameManager.isHeadless) solver.enabled = false;
        }

        var cable = Instantiate(cablePrefab, solver.transform);
        // Hidden until ResetCable has generated the rope.
        cable.GetComponent<Renderer>().enabled = false;

        var cableComponent = cable.GetComponent<Cable>();
        cableComponent.startPoint = startPoint;
        cableComponent.endPoint = endPoint;
        cableComponent.manual = manual;

        return cableComponent;
    }

    public void DeleteCable()
    {
        // The handle components live on the plug objects, not on the cable, so destroying the
        // cable alone would leave them there.
        Destroy(startHandle);
        Destroy(endHandle);
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // A cable removed during the socket sweep stops it before it removes the copies.
        if (clones != null) foreach (var clone in clones) Destroy(clone);
    }

    /// <summary>
    /// Control points go in this order: start, a point 0.02 along the start-to-end direction, the
    /// middle points, the matching point before the end, and the end. This makes the curve leave
    /// and enter each plug along that line. Example: with ends 1 unit apart on the x axis, the
    /// second point sits at x 0.02 and the second-to-last at x 0.98.
    /// </summary>
    private IEnumerator ResetCable()
    {
        var localStart = rope.transform.InverseTransformPoint(startPoint.position);
        var localEnd = rope.transform.InverseTransformPoint(endPoint.position);

        Vector3 direction = (localEnd - localStart).normalized * 0.02f;

        path.controlPoints.Clear();
        AddControlPoint(localStart);
        AddControlPoint(localStart + direction);

        Vector3 principalRadii;

        if (manual)
        {
            // The flag is raised on the origin plug only while the search runs and is cleared
            // afterwards, whether a path was found or not.
            var originPlug = startPoint.GetComponent<CablePlug>();
            if (originPlug) originPlug.isLoadingManual = true;

            // Pathfinder is awaited as a nested coroutine, so manualPath and blockedSocket are
            // final when it returns.
            yield return StartCoroutine(Pathfinder(startPoint, endPoint));
            if (blockedSocket)
            {
                yield return StartCoroutine(UnblockSockets());
                // Only one retry follows the sweep; if it is blocked again, or finds nothing, the
                // null check below decides the middle.
                yield return StartCoroutine(Pathfinder(startPoint, endPoint));
            }
            if (manualPath == null) manualPath = new Vector3[] { startPoint.position, endPoint.position };

            if (originPlug) originPlug.isLoadingManual = false;

            for (int i = 0; i < manualPath.Length; i++)
            {
                // Pathfinder returns world positions, converted here into the rope's local space
                // like the end points.
                AddControlPoint(rope.transform.InverseTransformPoint(manualPath[i]));
            }
        }
        else
        {
            // Without a search, two points offset by 0.02 on every axis on either side of the
            // midpoint give the curve a slight bend.
            Vector3 middle = (localStart + localEnd) / 2;
            AddControlPoint(middle + Vector3.one * 0.02f);
            AddControlPoint(middle - Vector3.one * 0.02f);
        }

        AddControlPoint(localEnd - direction);
        AddControlPoint(localEnd);

        // Headless runs stop with only the spline laid out: no particles, no solver membership and
        // no handles.
        if (GameManager.isHeadless) yield break;

        // Recalculate rope length
        path.RecalculateSplineLenght(1e-05f, 7);

        // Adjust rope resolution
        rope.resolution = thickness * particleCount * 16 / length;

        // Change pooled particle count when path becomes longer than length
        if (path.Length < length)
        {
            // Both counts use the same formula, one for the spline length and one for the target
            // length; their difference plus a margin of 20 becomes the pool. With the defaults and
            // a 0.5 unit path they come to about 35 and 70, so about 55 particles are pooled.
            int pathParticleCount = Mathf.CeilToInt(path.Length / thickness * rope.resolution / 16);
            int actualParticleCount = Mathf.CeilToInt(length / thickness * rope.resolution / 16);

            rope.pooledParticles = Math.Max(actualParticleCount - pathParticleCount, 0) + 20;
        }

        rope.Solver = solver;

        yield return StartCoroutine(rope.GeneratePhysicRepresentationForMesh());

        // If adding to the solver fails, the rope gets a fixed render thickness scale and a
        // regenerated representation and is shown unpinned; no radii, phase or handles are set.
        if (!rope.AddToSolver(null))
        {
            rope.GetComponent<ObiRopeExtrudedRenderer>().sectionThicknessScale = 0.06f;

            yield return StartCoroutine(rope.GeneratePhysicRepresentationForMesh());
            GetComponent<Renderer>().enabled = true;

            yield break;
        }

        // The shared counter advances only for cables that joined the solver, and every particle
        // of this rope gets the new value.
        ++phase;
        principalRadii = Vector3.one * thickness;

        // Set thickness and phase for new particles
        for (int i = 0; i < rope.principalRadii.Length; i++)
        {
            rope.principalRadii[i] = principalRadii;
            rope.phases[i] = phase;
        }

        // Push data to solver
        rope.PushDataToSolver(ParticleData.PRINCIPAL_RADII | ParticleData.PHASES);

        var batch = rope.DistanceConstraints.GetFirstBatch();
        // The spring indices are read as pairs, so the second index of the last constraint in the
        // first batch is taken as the far end particle; with N constraints it sits at position 2N
        // - 1.
        var endParticleIndex = batch.springIndices[(batch.ConstraintCount - 1) * 2 + 1];

        // Reuses a handle already on the plug or adds one; it pins particles 0 and 1 at the plug
        // and 0.015 units along the plug's forward axis, so the rope leaves the plug in that
        // direction.
        startHandle = startPoint.GetComponent<ObiParticleHandle>();
        if (startHandle == null) startHandle = startPoint.gameObject.AddComponent<ObiParticleHandle>();
        startHandle.Actor = rope;
        startHandle.AddParticle(0, startPoint.position, Quaternion.identity, rope.invMasses[0], 0);
        startHandle.AddParticle(1, startPoint.position + startPoint.forward * 0.015f, Quaternion.identity, rope.invMasses[0], 0);

        endHandle = endPoint.GetComponent<ObiParticleHandle>();
        if (endHandle == null) endHandle = endPoint.gameObject.AddComponent<ObiParticleHandle>();
        endHandle.Actor = rope;
        // The end plug pins the last particle and the one before it in the same way.
        endHandle.AddParticle(endParticleIndex, endPoint.position, Quaternion.identity, rope.invMasses[0], 0);
        endHandle.AddParticle(endParticleIndex - 1, endPoint.position + endPoint.forward * 0.015f, Quaternion.identity, rope.invMasses[0], 0);

        GetComponent<Renderer>().enabled = true;

        // Shrink cable visually when player connects a plug that shrinks the path
        if (rope.RestLength > length)
        {
            // Runs only when the generated rope is longer than the target: over 100 steps the
            // cursor slides from start to end while the length is interpolated, e.g. from a rest
            // length of 1.4 down to 1, step 50 sets 1.2 at the rope's middle.
            for (int i = 0; i < 100; i++)
            {
                cursor.normalizedCoord = i * 0.01f;
                cursor.ChangeLength(Mathf.Lerp(rope.RestLength, length, i * 0.01f));
                yield return shrinkCableWait;
            }
        }

        // This final call sets exactly the target length whether or not the shrink loop ran, so a
        // rope shorter than the target is changed here too.
        cursor.normalizedCoord = 0.5f;
        cursor.ChangeLength(length);
    }

    private void AddControlPoint(Vector3 point)
    {
        // Tangents are passed as zero, and the AutoSmooth mode is given so the curve is shaped
        // from the point positions.
        path.controlPoints.Add(new ObiCurve.ControlPoint(point, Vector3.zero, Vector3.zero, Vector3.zero, ObiCurve.ControlPoint.BezierCPMode.AutoSmooth));
    }

    /// <summary>
    /// Gives each plug a bare capsule collider copied from the plug's own, placed under the plug's
    /// parent 0.7 of the collider height back along local z. It slides these to the parent's origin
    /// over 21 frames and then destroys both. Example: a collider height of 0.04 starts the copy at
    /// z = -0.028.
    /// </summary>
    private IEnumerator UnblockSockets()
    {
        clones = new GameObject[2];
        var plugs = new Transform[] { startPoint, endPoint };
        var startPositions = new Vector3[2];

        for (int i = 0; i < 2; i++)
        {
            clones[i] = new GameObject("CablePlugCollider");
            // Kept inactive while being placed and sized, and activated only once it sits at its
            // start position.
            clones[i].SetActive(false);
            clones[i].transform.parent = plugs[i].transform.parent;
            clones[i].transform.localPosition = Vector3.zero;
            clones[i].transform.localRotation = Quaternion.identity;
            clones[i].transform.localScale = Vector3.one;

            var mainCollider = plugs[i].GetComponent<CapsuleCollider>();
            var clonedCollider = clones[i].AddComponent<CapsuleCollider>();
            clonedCollider.radius = mainCollider.radius;
            clonedCollider.height = mainCollider.height;
            clonedCollider.direction = mainCollider.direction;
            startPositions[i] = new Vector3(0, 0, mainCollider.height * -0.7f);
            clones[i].transform.localPosition = startPositions[i];
            clones[i].SetActive(true);
        }

        int frames = 20;
        for (int i = 0; i <= frames; i++)
        {
            // Sine easing from 0 to 1, fast at first and slowing near the end; at frame 10 of 20
            // the factor is about 0.71.
            float factor = Mathf.Sin((float)i / frames * Mathf.PI / 2);
            clones[0].transform.localPosition = Vector3.Lerp(startPositions[0], Vector3.zero, factor);
            clones[1].transform.localPosition = Vector3.Lerp(startPositions[1], Vector3.zero, factor);

            yield return null;
        }

        for (int i = 0; i < 2; i++)
        {
            // DestroyImmediate removes the colliders at once rather than at the end of the frame,
            // so the search that follows does not meet them.
            DestroyImmediate(clones[i]);
        }
    }

    /// <summary>
    /// Grows five search branches from each plug, one per direction set, each a stack of cells
    /// advancing pathfindResolution per step. After each free step from the first plug it linecasts
    /// to every cell reached from the second plug and builds manualPath from the first clear line.
    /// </summary>
    private IEnumerator Pathfinder(Transform begin, Transform end)
    {
        var plugs = new Transform[] { begin, end };
        var nodes = new Stack<Vector3>[2][];
        var cells = new Stack<Vector3>[2][];
        var directions = new Vector3[2][][];

        for (int i = 0; i < plugs.Length; i++)
        {
            // Each row is tried in order and the first free step wins, so the first vector is
            // preferred and the later ones are fallbacks; e.g. the first row tries backward from
            // the plug, then its right, then forward.
            directions[i] = new Vector3[][]
            {
                new Vector3[] { -plugs[i].forward, plugs[i].right, plugs[i].forward },
                new Vector3[] { -plugs[i].forward, -plugs[i].right, plugs[i].forward },
                new Vector3[] { plugs[i].forward, plugs[i].up, -plugs[i].forward },
                new Vector3[] { plugs[i].right, plugs[i].forward, -plugs[i].right },
                new Vector3[] { -plugs[i].right, plugs[i].forward, plugs[i].right },
            };

            for (int x = 0; x < directions[i].Length; x++)
            {
                for (int y = 0; y < directions[i][x].Length; y++)
                {
                    // Scaled to the step size, so each move is 0.01 units long.
                    directions[i][x][y] *= pathfindResolution;
                }
            }
        }

        int axisCount = directions[0].Length;
        var previousPosition = new Vector3[plugs.Length][];
        var previousDirection = new int[plugs.Length][];

        for (int i = 0; i < plugs.Length; i++)
        {
            nodes[i] = new Stack<Vector3>[axisCount];
            cells[i] = new Stack<Vector3>[axisCount];
            previousPosition[i] = new Vector3[axisCount];
            previousDirection[i] = new int[axisCount];

            for (int x = 0; x < axisCount; x++)
            {
                nodes[i][x] = new Stack<Vector3>();
                cells[i][x] = new Stack<Vector3>();
                // Every branch starts 0.02 units in front of its plug, two steps out from the
                // socket.
                cells[i][x].Push(plugs[i].position + plugs[i].forward * pathfindResolution * 2);
                previousPosition[i][x] = Vector3.zero;
                // -1 means no direction yet, so the first free step always records a node.
                previousDirection[i][x] = -1;
            }
        }

        // Search time is sliced: once more than 9 ms of real time have passed since the last
        // yield, the coroutine waits a frame.
        float startTime = Time.realtimeSinceStartup;
        // Per plug, this counts consecutive axis steps that found no free cell; any free step
        // resets it.
        var tries = new int[2];
        blockedSocket = false;

        for (int attempt = 0; attempt < pathfindLimit; attempt++)
        {
            for (int plugIndex = 0; plugIndex < plugs.Length; plugIndex++)
            {
                for (int axis = 0; axis < axisCount; axis++)
                {
                    // The count rises before each step and drops to zero on success, so seven
                    // failing steps in a row, more than one pass over the five axes, mark the
                    // socket as blocked and end the search.
                    if (tries[plugIndex] > axisCount + 1)
                    {
                        blockedSocket = true;
                        yield break;
                    }
                    else
                    {
                        tries[plugIndex]++;
                    }

                    Vector3 currentPosition = cells[plugIndex][axis].Peek();

                    for (int direction = 0; direction < directions[plugIndex][axis].Length; direction++)
                    {
                        if (Time.realtimeSinceStartup - startTime > 0.009f)
                        {
                            startTime = Time.realtimeSinceStartup;
                            yield return null;
                        }

                        Vector3 newPosition = currentPosition + directions[plugIndex][axis][direction];
                        // Skips stepping straight back to the cell this branch occupied before its
                        // last step.
                        if (newPosition == previousPosition[plugIndex][axis]) continue;

                        // A step is free when a sphere of radius pathfindResolution at the new
                        // cell touches no collider on the cable-collision layers, ignoring
                        // triggers.
                        if (!Physics.CheckSphere(newPosition, pathfindResolution, LayerDatabase.Instance.CableCollision, QueryTriggerInteraction.Ignore))
                        {
                            tries[plugIndex] = 0;

                            // Each change of direction pushes the cell before the turn, so nodes
                            // hold the corners of the branch rather than every cell.
                            if (previousDirection[plugIndex][axis] != direction)
                            {
                                previousDirection[plugIndex][axis] = direction;
                                nodes[plugIndex][axis].Push(cells[plugIndex][axis].Peek());
                            }

                            // In headless mode the free step is not taken, so the branch never
                            // grows and no connection is tried.
                            if (GameManager.isHeadless) break;

                            cells[plugIndex][axis].Push(newPosition);

                            // Try to find a path between both sockets
                            if (plugIndex == 0)
                            {
                                for (int axisB = 0; axisB < axisCount; axisB++)
                                {
                                    // Stacks enumerate newest first, so the most recent cells of
                                    // each second-plug branch are tested first.
                                    foreach (var cellB in cells[1][axisB])
                                    {
                                        if (!Physics.Linecast(newPosition, cellB, LayerDatabase.Instance.CableCollision, QueryTriggerInteraction.Ignore))
                                        {
                                            var points = new Vector3[] { newPosition, cellB };
                                            var axes = new int[] { axis, axisB };
                                            var pathPoints = new List<Vector3>();

                                            // The first plug's nodes come out newest first, and
                                            // Reverse puts them in order from that plug outward;
                                            // the second plug's nodes are added newest first,
                                            // which runs from the meeting point back toward that
                                            // plug.
                                            foreach (var node in nodes[0][axes[0]])
                                            {
                                                pathPoints.Add(node);
                                            }
                                            pathPoints.Reverse();
                                            pathPoints.Add(points[0]);
                                            pathPoints.Add(points[1]);
                                            foreach (var node in nodes[1][axes[1]])
                                            {
                                                pathPoints.Add(node);
                                            }

                                            // The path holds only corners and the two meeting
                                            // cells; ResetCable places the end points and lead-in
                                            // points around it.
                                            manualPath = pathPoints.ToArray();
                                            yield break;
                                        }
                                    }
                                }
                            }

                            // Only one step per branch per pass: after the first free direction
                            // the branch stops trying the others.
                            break;
                        }
                    }

                    // Recorded even when no step was taken, in which case the next pass compares
                    // against the cell the branch still stands on.
                    previousPosition[plugIndex][axis] = currentPosition;
                }
            }
        }

        // Reached when the pass limit runs out without a connection; manualPath is left unchanged
        // and blockedSocket stays false.
        yield return null;
    }
}
