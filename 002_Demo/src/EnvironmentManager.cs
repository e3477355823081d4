/*
 * Tracks which parking spots, reception desks, dressing slots, facility stations and queue spots
 * in the scene are free, and gives customers the Transforms to walk or drive to. At Start it finds
 * every area by child name under the "Environment" object and builds a bool occupancy list per
 * facility from its active children. It then switches areas on or off from BrandManager's unlock
 * count and rescans the A* graph. Each facility runs the same cycle: a Use method picks a random
 * free slot, marks it taken and returns its Transform, plus time and reward for paid facilities,
 * and the matching Release method clears that index again. Queues are counters that fill spots in
 * child order and are reset to zero all at once. When a level or unlock changes, the Update
 * methods re-enable the matching scene objects and rebuild the lists, keeping existing flags by
 * index.
 */
using Pathfinding;
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnvironmentManager : MonoBehaviour
{
    /// <summary>
    /// Points at the last instance whose Awake ran; other scripts reach the manager only through
    /// Instance.
    /// </summary>
    private static EnvironmentManager instance;
    public static EnvironmentManager Instance => instance;
    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Root of the scene layout; every other Transform here is found beneath it by child name, so
    /// renaming scene objects breaks Init.
    /// </summary>
    private Transform environment;
    /// <summary>
    /// Holds an "equipment" group of trigger objects, one per area in unlock order, plus the
    /// "femaleDressingTrigger" object.
    /// </summary>
    private Transform equipmentTrigger;
    [HideInInspector]
    public Transform doorPos;
    /// <summary>
    /// Parents whose children are spawn and exit points; GetBirthTarget and GetLeaveTarget pick one
    /// child at random.
    /// </summary>
    private Transform walkBirthArea;
    private Transform walkLeaveArea;
    private Transform carBirthArea;
    private Transform carLeaveArea;
    /// <summary>
    /// Child "parkingArea" of the parking variant chosen by the saved parking level; its children
    /// are the spots, indexed like parkingState.
    /// </summary>
    private Transform parkingArea;
    /// <summary>
    /// Active reception variant; each child is a desk that has its own "queue" child with the
    /// desk's waiting spots.
    /// </summary>
    private Transform receptionArea;
    /// <summary>
    /// Active dressing variant chosen by the dressing level; its children are the slots, apart from
    /// any named "extra".
    /// </summary>
    private Transform dressingArea;
    /// <summary>
    /// Each of these points at an area's "equipment" child, whose children are the stations handed
    /// out by the Use methods; the pool fields point at the bath areas.
    /// </summary>
    private Transform showerArea;
    private Transform poolArea;
    private Transform saunaArea;
    private Transform rubArea;
    private Transform dressingFemaleArea;
    private Transform showerFemaleArea;
    private Transform poolFemaleArea;
    private Transform saunaFemaleArea;
    private Transform rubFemaleArea;
    private Transform buffetArea;
    private Transform sweatingArea;
    private Transform spaArea;
    private Transform cinemaArea;
    private Transform chessArea;

    /// <summary>
    /// Queue parents; each child is one waiting spot, filled in child order by the matching
    /// Use...Queue method.
    /// </summary>
    private Transform dressQueue;
    private Transform showerQueue;
    private Transform poolQueue;
    private Transform saunaQueue;
    private Transform rubQueue;
    private Transform showerFemaleQueue;
    private Transform poolFemaleQueue;
    private Transform saunaFemaleQueue;
    private Transform rubFemaleQueue;
    private Transform buffetQueue;
    private Transform sweatingQueue;
    private Transform spaQueue;
    private Transform cinemaQueue;
    private Transform chessQueue;

    /// <summary>
    /// True means the spot at that index is taken; index i is the i-th active child of parkingArea
    /// and is also passed to GetChild, so active spots must come first among its children.
    /// </summary>
    private List<bool> parkingState;
    private List<bool> receptionState;
    /// <summary>
    /// One entry per active reception desk: how many customers are queued at it, and how many queue
    /// spots the desk has.
    /// </summary>
    private List<int> receptionQueueCount;
    private List<int> receptionQueueMaxCount;
    private List<bool> dressingState;
    private List<bool> dressingFemaleState;
    private List<bool> showerState;
    /// <summary>
    /// Next free shower queue spot and the total spot count; the queue is full when the two are
    /// equal. Every other facility below uses the same pair of fields.
    /// </summary>
    private int showerQueueCount;
    private int showerQueueMaxCount;
    private List<bool> showerFemaleState;
    private int showerFemaleQueueCount;
    private int showerFemaleQueueMaxCount;
    private List<bool> poolState;
    private int poolQueueCount;
    private int poolQueueMaxCount;
    private List<bool> poolFemaleState;
    private int poolFemaleQueueCount;
    private int poolFemaleQueueMaxCount;
    private List<bool> saunaState;
    private int saunaQueueCount;
    private int saunaQueueMaxCount;
    private List<bool> saunaFemaleState;
    private int saunaFemaleQueueCount;
    private int saunaFemaleQueueMaxCount;
    private List<bool> rubState;
    private int rubQueueCount;
    private int rubQueueMaxCount;
    private List<bool> rubFemaleState;
    private int rubFemaleQueueCount;
    private int rubFemaleQueueMaxCount;
    private List<bool> buffetState;
    private int buffetQueueCount;
    private int buffetQueueMaxCount;
    private List<bool> sweatingState;
    private int sweatingQueueCount;
    private int sweatingQueueMaxCount;
    private List<bool> spaState;
    private int spaQueueCount;
    private int spaQueueMaxCount;
    private List<bool> cinemaState;
    private int cinemaQueueCount;
    private int cinemaQueueMaxCount;
    private List<bool> chessState;
    private int chessQueueCount;
    private int chessQueueMaxCount;
    /// <summary>
    /// The 13 area roots in a fixed order. Position i here is also the index passed to
    /// EquipmentManager for that area (shower 0, bath 1, sauna 2, rub 3, the female versions 4 to
    /// 7, buffet 8, sweating 9, spa 10, cinema 11, chess 12), and the unlock count opens areas in
    /// this order.
    /// </summary>
    private List<Transform> equipmentArea;
    private void Start()
    {
        // Init must come first, because UpdateEquipment walks equipmentArea and resizes state
        // lists that only Init creates.
        Init();
        UpdateEquipment();

        // Called for both values of the flag; true and false are the same two sides that
        // UpdateDressingCount and UpdateDressingFemaleCount pass to GetDressingLevel.
        DressingManager.Instance.UpdateDressingRemainText(true);
        DressingManager.Instance.UpdateDressingRemainText(false);
    }

    private void Init()
    {
        // Looked up by name once; if no object named "Environment" exists, reading .transform
        // throws here and none of the fields below get set.
        environment = GameObject.Find("Environment").transform;
        equipmentTrigger = GameObject.Find("Environment").transform.Find("EquipmentTrigger");

        //doorpos
        doorPos = environment.Find("doorPos");

        //walkBirth
        walkBirthArea = environment.Find("walkArea").Find("walkBirth");
        //walkLeave
        walkLeaveArea = environment.Find("walkArea").Find("walkLeave");
        //carBirth
        carBirthArea = environment.Find("carArea").Find("carBirth");
        //carLeave
        carLeaveArea = environment.Find("carArea").Find("carLeave");

        // Each area root holds an "equipment" child with its stations and a "queue" child with its
        // waiting spots; both are read here.
        showerArea = environment.Find("showerArea").Find("equipment");
        poolArea = environment.Find("bathArea").Find("equipment");
        saunaArea = environment.Find("saunaArea").Find("equipment");
        rubArea = environment.Find("rubArea").Find("equipment");
        showerFemaleArea = environment.Find("showerFemaleArea").Find("equipment");
        poolFemaleArea = environment.Find("bathFemaleArea").Find("equipment");
        saunaFemaleArea = environment.Find("saunaFemaleArea").Find("equipment");
        rubFemaleArea = environment.Find("rubFemaleArea").Find("equipment");
        buffetArea = environment.Find("buffetArea").Find("equipment");
        sweatingArea = environment.Find("sweatingArea").Find("equipment");
        spaArea = environment.Find("spaArea").Find("equipment");
        cinemaArea = environment.Find("cinemaArea").Find("equipment");
        chessArea = environment.Find("chessArea").Find("equipment");
        // The order of these Add calls sets the equipment index used by UpdateEquipment,
        // UpdateEquipmentTrigger and the Use methods, so any new area has to be appended in step
        // with EquipmentManager's indexes.
        equipmentArea = new List<Transform>();
        equipmentArea.Add(environment.Find("showerArea"));
        equipmentArea.Add(environment.Find("bathArea"));
        equipmentArea.Add(environment.Find("saunaArea"));
        equipmentArea.Add(environment.Find("rubArea"));
        equipmentArea.Add(environment.Find("showerFemaleArea"));
        equipmentArea.Add(environment.Find("bathFemaleArea"));
        equipmentArea.Add(environment.Find("saunaFemaleArea"));
        equipmentArea.Add(environment.Find("rubFemaleArea"));
        equipmentArea.Add(environment.Find("buffetArea"));
        equipmentArea.Add(environment.Find("sweatingArea"));
        equipmentArea.Add(environment.Find("spaArea"));
        equipmentArea.Add(environment.Find("cinemaArea"));
        equipmentArea.Add(environment.Find("chessArea"));
        
        // Queue parents for the same 13 areas, in the same order as above.
        showerQueue = environment.Find("showerArea").Find("queue");
        poolQueue = environment.Find("bathArea").Find("queue");
        saunaQueue = environment.Find("saunaArea").Find("queue");
        rubQueue = environment.Find("rubArea").Find("queue");
        showerFemaleQueue = environment.Find("showerFemaleArea").Find("queue");
        poolFemaleQueue = environment.Find("bathFemaleArea").Find("queue");
        saunaFemaleQueue = environment.Find("saunaFemaleArea").Find("queue");
        rubFemaleQueue = environment.Find("rubFemaleArea").Find("queue");
        buffetQueue = environment.Find("buffetArea").Find("queue");
        sweatingQueue = environment.Find("sweatingArea").Find("queue");
        spaQueue = environment.Find("spaArea").Find("queue");
        cinemaQueue = environment.Find("cinemaArea").Find("queue");
        chessQueue = environment.Find("chessArea").Find("queue");
        // The parking, reception and dressing Init methods first select their level variant and
        // then count its active children. The equipment Init methods count whatever stations are
        // active in the scene at this moment, before UpdateEquipment has switched any on.
        InitParkingState();
        InitReceptionState();
        InitDressingState();
        InitShowerState();
        InitPoolState();
        InitSaunaState();
        InitRubState();
        InitDressingFemaleState();
        InitShowerFemaleState();
        InitPoolFemaleState();
        InitSaunaFemaleState();
        InitRubFemaleState();
        InitBuffetState();
        InitSweatingState();
        InitSpaState();
        InitCinemaState();
        InitChessState();

        // Syncs the trigger objects with the unlock count once all lists exist.
        UpdateEquipmentTrigger();
    }

    /// <summary>
    /// Shows one trigger per unlocked area and, at five unlocks, swaps the female dressing trigger
    /// for the cube that blocks that area.
    /// </summary>
    private void UpdateEquipmentTrigger()
    {
        // The count of unlocked areas in equipmentArea order, so 0 means none and 13 means all.
        int unlockCount = BrandManager.Instance.GetEquipmentUnlockCount();
        Transform areas = equipmentTrigger.Find("equipment");
        for (int i = 0; i < areas.childCount; i++)
        {
            // Example: with unlockCount 3, trigger children 0 to 2 stay active and every later
            // child is hidden.
            areas.GetChild(i).gameObject.SetActive(i < unlockCount);
        }

        // Five unlocks means index 4, the female shower area, is open, so the female dressing
        // trigger appears and the cube covering it is hidden; these two lines set the two objects
        // to opposite states.
        equipmentTrigger.Find("femaleDressingTrigger").gameObject.SetActive(unlockCount >= 5);
        environment.Find("building").Find("dressingFemaleCube").gameObject.SetActive(unlockCount < 5);
    }

    /// <summary>
    /// Applies the unlock count and per-area station counts to the scene, then resizes the station
    /// lists and rebuilds pathfinding. Public so it can be called again after an unlock or a
    /// station purchase.
    /// </summary>
    public void UpdateEquipment()
    {
        int unlockCount = BrandManager.Instance.GetEquipmentUnlockCount();
        // Areas before the newest unlocked one are active with their Wall off, the newest one is
        // active with its Wall on, and later areas are hidden. Example with unlockCount 3: areas 0
        // and 1 open, area 2 shown with its Wall, areas 3 to 12 hidden. With unlockCount 0, every
        // area is hidden.
        for (int i = 0; i < equipmentArea.Count; i++)
        {
            // Not every area needs a Wall child; each use below is null-checked, so a missing Wall
            // is skipped.
            Transform wall = equipmentArea[i].Find("Wall");
            if (i < unlockCount - 1)
            {
                equipmentArea[i].gameObject.SetActive(true);
                if (wall) { wall.gameObject.SetActive(false); }
            } else if (i == unlockCount - 1)
            {
                equipmentArea[i].gameObject.SetActive(true);
                if (wall) { wall.gameObject.SetActive(true); }
            } else
            {
                equipmentArea[i].gameObject.SetActive(false);
            }
        }

        // Only unlocked areas get their station count applied, so unlockCount must not exceed the
        // 13 entries in equipmentArea.
        for (int i = 0; i < unlockCount; i++)
        {
            // Areas whose name starts with "dressing" are left out of the station count step.
            if (!equipmentArea[i].name.StartsWith("dressing"))
            {
                // Shows the first count stations of this area and hides the rest; for example, a
                // count of 2 in an area with 4 stations leaves children 0 and 1 on and 2 and 3
                // off.
                int count = EquipmentManager.Instance.GetEquipmentCount(i);
                Transform area = equipmentArea[i].Find("equipment");
                for (int j = 0; j < area.childCount; j++)
                {
                    area.GetChild(j).gameObject.SetActive(j < count);
                }
            }
        }

        // Must follow the activation above, because the ReInit methods size each state list from
        // the stations that are now active.
        ReInitEquipmentState();
        // Rebuilds the navigation graph so paths account for the walls and stations that were just
        // switched.
        ReScan();
    }

    /// <summary>
    /// Finds the object named "Astar" on every call and runs AstarPath.Scan, which recalculates all
    /// of its graphs; public so other scripts can rescan after they change the scene.
    /// </summary>
    public void ReScan()
    {
        GameObject.Find("Astar").GetComponent<AstarPath>().Scan();
    }

    /// <summary>
    /// UpdateParkingCount runs first so that parkingArea is set. Its ReInit step returns early
    /// because parkingState is still null, and the list is then built here with every spot free.
    /// </summary>
    private void InitParkingState()
    {
        UpdateParkingCount();

        parkingState = new List<bool>();
        foreach (Transform item in parkingArea)
        {
            if (item.gameObject.activeSelf)
            {
                parkingState.Add(false);
            }
        }
    }

    /// <summary>
    /// Rebuilds the parking flags after a level change. Each existing spot keeps its occupied flag
    /// at the same index, so a customer holding an index still matches its spot.
    /// </summary>
    private void ReInitParkingState()
    {
        // Null only before InitParkingState has built the list, which is the case during the first
        // UpdateParkingCount call.
        if (parkingState == null) { return; }
        // Copy taken before the field is replaced, so the old flags survive the rebuild.
        List<bool> oldStates = new List<bool>(parkingState.ToArray());
        parkingState = new List<bool>();
        foreach (Transform item in parkingArea)
        {
            if (item.gameObject.activeSelf)
            {
                parkingState.Add(false);
            }
        }
        // Old flags overwrite the fresh false entries one by one by index; spots beyond the old
        // count start free.
        for (int i = 0; i < oldStates.Count; i++)
        {
            parkingState[i] = oldStates[i];
        }
    }

    /// <summary>
    /// Reads the saved level through ES3, with 1 as the default when nothing is stored, and
    /// activates only the variant at child index level - 1.
    /// </summary>
    public void UpdateParkingCount()
    {
        int level = ES3.Load<int>("parkingLevel", 1);
        Transform areas = environment.Find("parkingArea");
        for (int i = 0; i < areas.childCount; i++)
        {
            // Example: level 2 activates child 1, points parkingArea at its "parkingArea" child
            // and hides children 0, 2 and on. A level with no matching child hides all of them and
            // leaves parkingArea as it was.
            if (level - 1 == i)
            {
                areas.GetChild(i).gameObject.SetActive(true);
                parkingArea = areas.GetChild(i).Find("parkingArea");
            } else
            {
                areas.GetChild(i).gameObject.SetActive(false);
            }
        }

        // Carries existing occupancy into the list for the newly selected spots.
        ReInitParkingState();
    }

    /// <summary>
    /// Collects every free index and returns one at random. Random.Range with int arguments
    /// excludes the upper bound, so the pick is a valid list position. Returns -1 when every spot
    /// is taken or the list is empty.
    /// </summary>
    private int GetIdleParking()
    {
        List<int> idleIndexes = new List<int>();
        for (int i = 0; i < parkingState.Count; i++)
        {
            if (!parkingState[i])
            {
                idleIndexes.Add(i);
            }
        }
        if (idleIndexes.Count > 0)
        {
            return idleIndexes[UnityEngine.Random.Range(0, idleIndexes.Count)];
        } else
        {
            return -1;
        }
    }

    private void UpdateParkingState(int index, bool state)
    {
        parkingState[index] = state;
    }

    /// <summary>
    /// Reserves a random free spot. On success, target is the spot Transform, index is the value to
    /// pass back to ReleaseParking later, and the flag is set before returning true. On failure,
    /// both ref arguments keep their old values and false is returned.
    /// </summary>
    public bool UseParking(ref Transform target, ref int index)
    {
        int i = GetIdleParking();
        if (i == -1)
        {
            return false;
        } else
        {
            target = parkingArea.GetChild(i);
            index = i;
            UpdateParkingState(i, true);
            return true;
        }
    }

    /// <summary>
    /// The index should be one returned by UseParking. Releasing an index twice just writes false
    /// again.
    /// </summary>
    public void ReleaseParking(int index)
    {
        UpdateParkingState(index, false);
    }

    /// <summary>
    /// Counts the spots currently flagged as taken by walking the whole list.
    /// </summary>
    public int GetUsedParking()
    {
        int result = 0;
        foreach (var item in parkingState)
        {
            if (item) { result++; }
        }
        return result;
    }


    /// <summary>
    /// Selects the desk variant first, then builds three parallel lists with one entry per active
    /// desk: busy flag, current queue length and queue capacity taken from the child count of the
    /// desk's "queue" object.
    /// </summary>
    private void InitReceptionState()
    {
        UpdateReceptionCount();

        receptionState = new List<bool>();
        receptionQueueCount = new List<int>();
        receptionQueueMaxCount = new List<int>();
        foreach (Transform item in receptionArea)
        {
            if (item.gameObject.activeSelf)
            {
                receptionState.Add(false);
                receptionQueueCount.Add(0);
                receptionQueueMaxCount.Add(item.Find("queue").childCount);
            }
        }
    }

    /// <summary>
    /// Keeps busy flags, queue lengths and capacities for desks that existed before. For those
    /// indexes, the old capacity replaces the one just read from the scene; only newly added desks
    /// take their capacity from the scene.
    /// </summary>
    private void ReInitReceptionState()
    {
        if (receptionState == null) { return; }
        List<bool> oldStates = new List<bool>(receptionState.ToArray());
        List<int> oldQueueCounts = new List<int>(receptionQueueCount.ToArray());
        List<int> oldQueueMaxCounts = new List<int>(receptionQueueMaxCount.ToArray());
        receptionState = new List<bool>();
        receptionQueueCount = new List<int>();
        receptionQueueMaxCount = new List<int>();
        foreach (Transform item in receptionArea)
        {
            if (item.gameObject.activeSelf)
            {
                receptionState.Add(false);
                receptionQueueCount.Add(0);
                receptionQueueMaxCount.Add(item.Find("queue").childCount);
            }
        }
        for (int i = 0; i < oldStates.Count; i++)
        {
            receptionState[i] = oldStates[i];
        }
        for (int i = 0; i < oldQueueCounts.Count; i++)
        {
            receptionQueueCount[i] = oldQueueCounts[i];
        }
        for (int i = 0; i < oldQueueMaxCounts.Count; i++)
        {
            receptionQueueMaxCount[i] = oldQueueMaxCounts[i];
        }
    }

    /// <summary>
    /// The variant comes from ReceptionManager's desk count instead of a saved level, and the
    /// variant object itself becomes receptionArea; a count of 3 activates child 2 and hides the
    /// rest.
    /// </summary>
    public void UpdateReceptionCount()
    {
        int count = ReceptionManager.Instance.GetReceptionCount();
        Transform areas = environment.Find("receptionArea");
        for (int i = 0; i < areas.childCount; i++)
        {
            if (count - 1 == i)
            {
                areas.GetChild(i).gameObject.SetActive(true);
                receptionArea = areas.GetChild(i);
            } else
            {
                areas.GetChild(i).gameObject.SetActive(false);
            }
        }

        ReInitReceptionState();
    }

    /// <summary>
    /// Random free desk index, or -1 when all desks are busy.
    /// </summary>
    private int GetIdleReception()
    {
        List<int> idleIndexes = new List<int>();
        for (int i = 0; i < receptionState.Count; i++)
        {
            if (!receptionState[i])
            {
                idleIndexes.Add(i);
            }
        }
        if (idleIndexes.Count > 0)
        {
            return idleIndexes[UnityEngine.Random.Range(0, idleIndexes.Count)];
        }
        else
        {
            return -1;
        }
    }

    private void UpdateReceptionState(int index, bool state)
    {
        receptionState[index] = state;
    }

    /// <summary>
    /// Reserves a random free desk and fills time and reward from ReceptionManager using the same
    /// index, so desk i's values come from ReceptionManager entry i. On failure, the ref arguments
    /// are left as they were.
    /// </summary>
    public bool UseReception(ref Transform target, ref float time, ref double reward, ref int index)
    {
        int i = GetIdleReception();
        if (i == -1)
        {
            return false;
        }
        else
        {
            target = receptionArea.GetChild(i);
            time = ReceptionManager.Instance.GetReceptionTime(i);
            reward = ReceptionManager.Instance.GetReceptionReward(i);
            index = i;
            UpdateReceptionState(i, true);
            return true;
        }
    }

    /// <summary>
    /// Frees the desk at the index UseReception returned.
    /// </summary>
    public void ReleaseReception(int index)
    {
        UpdateReceptionState(index, false);
    }

    /// <summary>
    /// Picks the shortest queue. Because the comparison is &lt;=, ties go to the last desk with
    /// that length. Example: counts [2, 1, 1] give min 1 at index 2. Capacity is checked only for
    /// the chosen desk, and -1 means even that queue is full.
    /// </summary>
    private int GetIdleReceptionQueue()
    {
        // Reads index 0 before the loop, so at least one desk must be active.
        int min = receptionQueueCount[0];
        int index = 0;
        for (int i = 0; i < receptionQueueCount.Count; i++)
        {
            if (receptionQueueCount[i] <= min)
            {
                min = receptionQueueCount[i];
                index = i;
            }
        }
        if (min >= receptionQueueMaxCount[index])
        {
            return -1;
        } else
        {
            return index;
        }
    }

    private void UpdateReceptionQueueState(int index, int count)
    {
        receptionQueueCount[index] = count;
    }

    /// <summary>
    /// Appends to the chosen queue. For example, with 2 customers already queued there, count
    /// becomes 3 and target is queue child 2, the third spot.
    /// </summary>
    public bool UseReceptionQueue(ref Transform target)
    {
        int i = GetIdleReceptionQueue();
        if (i == -1)
        {
            return false;
        }
        else
        {
            Transform queue = receptionArea.GetChild(i).Find("queue");
            int count = (receptionQueueCount[i] + 1);
            target = queue.GetChild(count - 1);
            UpdateReceptionQueueState(i, count);
            return true;
        }
    }

    /// <summary>
    /// Empties every desk's queue counter at once; it takes no index, so every queued reception
    /// customer is treated as released together.
    /// </summary>
    public void ReleaseReceptionQueue()
    {
        for (int i = 0; i < receptionQueueCount.Count; i++)
        {
            UpdateReceptionQueueState(i, 0);
        }
    }

    /// <summary>
    /// Resizes all 13 station lists after UpdateEquipment has switched stations, then refreshes the
    /// triggers. Dressing, parking and reception lists are not touched here; they change only
    /// through their own Update methods.
    /// </summary>
    private void ReInitEquipmentState()
    {
        ReInitShowerState();
        ReInitPoolState();
        ReInitSaunaState();
        ReInitRubState();
        ReInitShowerFemaleState();
        ReInitPoolFemaleState();
        ReInitSaunaFemaleState();
        ReInitRubFemaleState();
        ReInitBuffetState();
        ReInitSweatingState();
        ReInitSpaState();
        ReInitCinemaState();
        ReInitChessState();

        UpdateEquipmentTrigger();
    }

    /// <summary>
    /// Same pattern as parking: UpdateDressingCount selects the variant first, and its ReInit step
    /// returns early while the list is still null.
    /// </summary>
    private void InitDressingState()
    {
        UpdateDressingCount();

        dressingState = new List<bool>();
        foreach (Transform item in dressingArea)
        {
            // Children named "extra" are not counted as slots, but UseDressing still maps list
            // index i to GetChild(i), so any "extra" or inactive child must come after the counted
            // slots for indexes to line up.
            if (item.gameObject.activeSelf && item.name != "extra")
            {
                dressingState.Add(false);
            }
        }
    }

    /// <summary>
    /// Keeps existing slot flags by index after the dressing level changes, the same way
    /// ReInitParkingState does.
    /// </summary>
    private void ReInitDressingState()
    {
        if (dressingState == null) { return; }
        List<bool> oldStates = new List<bool>(dressingState.ToArray());
        dressingState = new List<bool>();
        foreach (Transform item in dressingArea)
        {
            if (item.gameObject.activeSelf && item.name != "extra")
            {
                dressingState.Add(false);
            }
        }
        for (int i = 0; i < oldStates.Count; i++)
        {
            dressingState[i] = oldStates[i];
        }
    }

    /// <summary>
    /// Uses the dressing level for the true side. It also looks up dressQueue each time, and
    /// activates only the variant at child index level - 1.
    /// </summary>
    public void UpdateDressingCount()
    {
        int level = DressingManager.Instance.GetDressingLevel(true);
        Transform areas = environment.Find("dressingArea").Find("equipment");
        dressQueue = environment.Find("dressingArea").Find("dressQueue");
        for (int i = 0; i < areas.childCount; i++)
        {
            if (level - 1 == i)
            {
                areas.GetChild(i).gameObject.SetActive(true);
                dressingArea = areas.GetChild(i);
            }
            else
            {
                areas.GetChild(i).gameObject.SetActive(false);
            }
        }

        ReInitDressingState();
    }

    /// <summary>
    /// Random free slot index, or -1 when every slot is taken.
    /// </summary>
    private int GetIdleDressing()
    {
        List<int> idleIndexes = new List<int>();
        for (int i = 0; i < dressingState.Count; i++)
        {
            if (!dressingState[i])
            {
                idleIndexes.Add(i);
            }
        }
        if (idleIndexes.Count > 0)
        {
            return idleIndexes[UnityEngine.Random.Range(0, idleIndexes.Count)];
        }
        else
        {
            return -1;
        }
    }

    private void UpdateDressingState(int index, bool state)
    {
        dressingState[index] = state;
    }

    /// <summary>
    /// Reserves a random free slot and returns its Transform and index; dressing carries no time or
    /// reward here.
    /// </summary>
    public bool UseDressing(ref Transform target, ref int index)
    {
        int i = GetIdleDressing();
        if (i == -1)
        {
            return false;
        }
        else
        {
            target = dressingArea.GetChild(i);
            index = i;
            UpdateDressingState(i, true);
            return true;
        }
    }

    public void ReleaseDressing(int index)
    {
        UpdateDressingState(index, false);
    }

    /// <summary>
    /// Counts the slots flagged as taken.
    /// </summary>
    public int GetUsedDressing()
    {
        int result = 0;
        foreach (var item in dressingState)
        {
            if (item) { result++; }
        }
        return result;
    }

    /// <summary>
    /// Female-side version of InitDressingState, with the same exclusion of children named "extra".
    /// </summary>
    private void InitDressingFemaleState()
    {
        UpdateDressingFemaleCount();

        dressingFemaleState = new List<bool>();
        foreach (Transform item in dressingFemaleArea)
        {
            if (item.gameObject.activeSelf && item.name != "extra")
            {
                dressingFemaleState.Add(false);
            }
        }
    }

    private void ReInitDressingFemaleState()
    {
        if (dressingFemaleState == null) { return; }
        List<bool> oldStates = new List<bool>(dressingFemaleState.ToArray());
        dressingFemaleState = new List<bool>();
        foreach (Transform item in dressingFemaleArea)
        {
            if (item.gameObject.activeSelf && item.name != "extra")
            {
                dressingFemaleState.Add(false);
            }
        }
        for (int i = 0; i < oldStates.Count; i++)
        {
            dressingFemaleState[i] = oldStates[i];
        }
    }

    /// <summary>
    /// The whole female dressing area is shown only at five or more unlocks, the same threshold as
    /// in UpdateEquipmentTrigger; the level variant inside it is selected either way.
    /// </summary>
    public void UpdateDressingFemaleCount()
    {
        int equipmentUnlock = BrandManager.Instance.GetEquipmentUnlockCount();
        environment.Find("dressingFemaleArea").gameObject.SetActive(equipmentUnlock >= 5);

        // false selects the female side of the dressing level.
        int level = DressingManager.Instance.GetDressingLevel(false);
        Transform areas = environment.Find("dressingFemaleArea").Find("equipment");
        for (int i = 0; i < areas.childCount; i++)
        {
            if (level - 1 == i)
            {
                areas.GetChild(i).gameObject.SetActive(true);
                dressingFemaleArea = areas.GetChild(i);
            }
            else
            {
                areas.GetChild(i).gameObject.SetActive(false);
            }
        }

        ReInitDressingFemaleState();
    }

    private int GetIdleDressingFemale()
    {
        List<int> idleIndexes = new List<int>();
        for (int i = 0; i < dressingFemaleState.Count; i++)
        {
            if (!dressingFemaleState[i])
            {
                idleIndexes.Add(i);
            }
        }
        if (idleIndexes.Count > 0)
        {
            return idleIndexes[UnityEngine.Random.Range(0, idleIndexes.Count)];
        }
        else
        {
            return -1;
        }
    }

    private void UpdateDressingFemaleState(int index, bool state)
    {
        dressingFemaleState[index] = state;
    }

    /// <summary>
    /// Reserves a random free female dressing slot; the returned index must go back to
    /// ReleaseDressingFemale.
    /// </summary>
    public bool UseDressingFemale(ref Transform target, ref int index)
    {
        int i = GetIdleDressingFemale();
        if (i == -1)
        {
            return false;
        }
        else
        {
            target = dressingFemaleArea.GetChild(i);
            index = i;
            UpdateDressingFemaleState(i, true);
            return true;
        }
    }

    public void ReleaseDressingFemale(int index)
    {
        UpdateDressingFemaleState(index, false);
    }

    public int GetUsedDressingFemale()
    {
        int result = 0;
        foreach (var item in dressingFemaleState)
        {
            if (item) { result++; }
        }
        return result;
    }

    /// <summary>
    /// The queue starts empty and its capacity is the number of spots under showerQueue. Only
    /// stations active at this moment are counted; UpdateEquipment later grows the list through
    /// ReInitShowerState.
    /// </summary>
    private void InitShowerState()
    {
        showerState = new List<bool>();
        showerQueueCount = 0;
        showerQueueMaxCount = showerQueue.childCount;
        foreach (Transform item in showerArea)
        {
            if (item.gameObject.activeSelf)
            {
                showerState.Add(false);
            }
        }
    }

    /// <summary>
    /// Has no null check, so it relies on InitShowerState having run in Init before UpdateEquipment
    /// calls it; the same holds for every station ReInit method below.
    /// </summary>
    private void ReInitShowerState()
    {
        List<bool> oldStates = new List<bool>(showerState.ToArray());
        showerState = new List<bool>();
        foreach (Transform item in showerArea)
        {
            if (item.gameObject.activeSelf)
            {
                showerState.Add(false);
            }
        }
        // Keeps each station's busy flag by index so customers already using a shower keep their
        // slot after a resize.
        for (int i = 0; i < oldStates.Count; i++)
        {
            showerState[i] = oldStates[i];
        }
    }

    /// <summary>
    /// Random choice among free showers, so load spreads across stations instead of always filling
    /// the first; -1 when none is free.
    /// </summary>
    private int GetIdleShower()
    {
        List<int> idleIndexes = new List<int>();
        for (int i = 0; i < showerState.Count; i++)
        {
            if (!showerState[i])
            {
                idleIndexes.Add(i);
            }
        }
        if (idleIndexes.Count > 0)
        {
            return idleIndexes[UnityEngine.Random.Range(0, idleIndexes.Count)];
        }
        else
        {
            return -1;
        }
    }

    private void UpdateShowerState(int index, bool state)
    {
        showerState[index] = state;
    }

    /// <summary>
    /// Reserves a random free shower; time and reward come from EquipmentManager index 0, the
    /// shower position in equipmentArea.
    /// </summary>
    public bool UseShower(ref Transform target, ref float time, ref double reward, ref int index)
    {
        int i = GetIdleShower();
        if (i == -1)
        {
            return false;
        }
        else
        {
            target = showerArea.GetChild(i);
            time = EquipmentManager.Instance.GetEquipmentTime(0);
            reward = EquipmentManager.Instance.GetIncomePerCustomer(0);
            index = i;
            UpdateShowerState(i, true);
            return true;
        }
    }

    public void ReleaseShower(int index)
    {
        UpdateShowerState(index, false);
    }

    /// <summary>
    /// Hands out queue spots in child order. With count 0, target is child 0 and count becomes 1;
    /// once count equals the spot count, false is returned and nothing changes.
    /// </summary>
    public bool UseShowerQueue(ref Transform target)
    {
        if (showerQueueCount >= showerQueueMaxCount)
        {
            return false;
        }
        else
        {
            target = showerQueue.GetChild(showerQueueCount);
            showerQueueCount += 1;
            return true;
        }
    }

    /// <summary>
    /// Resets the counter only. Spots are not freed one by one, so after this the whole queue
    /// counts as empty and the next caller gets spot 0 again.
    /// </summary>
    public void ReleaseShowerQueue()
    {
        showerQueueCount = 0;
    }



    /// <summary>
    /// Female shower stations and queue, set up like InitShowerState.
    /// </summary>
    private void InitShowerFemaleState()
    {
        showerFemaleState = new List<bool>();
        showerFemaleQueueCount = 0;
        showerFemaleQueueMaxCount = showerFemaleQueue.childCount;
        foreach (Transform item in showerFemaleArea)
        {
            if (item.gameObject.activeSelf)
            {
                showerFemaleState.Add(false);
            }
        }
    }

    /// <summary>
    /// Resizes the female shower list from the stations now active, keeping old flags by index.
    /// </summary>
    private void ReInitShowerFemaleState()
    {
        List<bool> oldStates = new List<bool>(showerFemaleState.ToArray());
        showerFemaleState = new List<bool>();
        foreach (Transform item in showerFemaleArea)
        {
            if (item.gameObject.activeSelf)
            {
                showerFemaleState.Add(false);
            }
        }
        for (int i = 0; i < oldStates.Count; i++)
        {
            showerFemaleState[i] = oldStates[i];
        }
    }

    private int GetIdleShowerFemale()
    {
        List<int> idleIndexes = new List<int>();
        for (int i = 0; i < showerFemaleState.Count; i++)
        {
            if (!showerFemaleState[i])
            {
                idleIndexes.Add(i);
            }
        }
        if (idleIndexes.Count > 0)
        {
            return idleIndexes[UnityEngine.Random.Range(0, idleIndexes.Count)];
        }
        else
        {
            return -1;
        }
    }

    private void UpdateShowerFemaleState(int index, bool state)
    {
        showerFemaleState[index] = state;
    }

    /// <summary>
    /// Uses EquipmentManager index 4, the female shower position in equipmentArea.
    /// </summary>
    public bool UseShowerFemale(ref Transform target, ref float time, ref double reward, ref int index)
    {
        int i = GetIdleShowerFemale();
        if (i == -1)
        {
            return false;
        }
        else
        {
            target = showerFemaleArea.GetChild(i);
            time = EquipmentManager.Instance.GetEquipmentTime(4);
            reward = EquipmentManager.Instance.GetIncomePerCustomer(4);
            index = i;
            UpdateShowerFemaleState(i, true);
            return true;
        }
    }

    public void ReleaseShowerFemale(int index)
    {
        UpdateShowerFemaleState(index, false);
    }

    /// <summary>
    /// Same counter logic as UseShowerQueue, on the female shower queue.
    /// </summary>
    public bool UseShowerFemaleQueue(ref Transform target)
    {
        if (showerFemaleQueueCount >= showerFemaleQueueMaxCount)
        {
            return false;
        }
        else
        {
            target = showerFemaleQueue.GetChild(showerFemaleQueueCount);
            showerFemaleQueueCount += 1;
            return true;
        }
    }

    /// <summary>
    /// Treats the whole female shower queue as empty again.
    /// </summary>
    public void ReleaseShowerFemaleQueue()
    {
        showerFemaleQueueCount = 0;
    }


    /// <summary>
    /// Pool stations come from the "bathArea" equipment child; the queue starts empty with capacity
    /// equal to the spot count.
    /// </summary>
    private void InitPoolState()
    {
        poolState = new List<bool>();
        poolQueueCount = 0;
        poolQueueMaxCount = poolQueue.childCount;
        foreach (Transform item in poolArea)
        {
            if (item.gameObject.activeSelf)
            {
                poolState.Add(false);
            }
        }
    }

    /// <summary>
    /// Resizes the pool list after UpdateEquipment, keeping old flags by index.
    /// </summary>
    private void ReInitPoolState()
    {
        List<bool> oldStates = new List<bool>(poolState.ToArray());
        poolState = new List<bool>();
        foreach (Transform item in poolArea)
        {
            if (item.gameObject.activeSelf)
            {
                poolState.Add(false);
            }
        }
        for (int i = 0; i < oldStates.Count; i++)
        {
            poolState[i] = oldStates[i];
        }
    }

    /// <summary>
    /// Random free pool index, or -1 when none is free.
    /// </summary>
    private int GetIdlePool()
    {
        List<int> idleIndexes = new List<int>();
        for (int i = 0; i < poolState.Count; i++)
        {
            if (!poolState[i])
            {
                idleIndexes.Add(i);
            }
        }
        if (idleIndexes.Count > 0)
        {
            return idleIndexes[UnityEngine.Random.Range(0, idleIndexes.Count)];
        }
        else
        {
            return -1;
        }
    }

    private void UpdatePoolState(int index, bool state)
    {
        poolState[index] = state;
    }

    /// <summary>
    /// Uses EquipmentManager index 1, the bath area's position in equipmentArea.
    /// </summary>
    public bool UsePool(ref Transform target, ref float time, ref double reward, ref int index)
    {
        int i = GetIdlePool();
        if (i == -1)
        {
            return false;
        }
        else
        {
            target = poolArea.GetChild(i);
            time = EquipmentManager.Instance.GetEquipmentTime(1);
            reward = EquipmentManager.Instance.GetIncomePerCustomer(1);
            index = i;
            UpdatePoolState(i, true);
            return true;
        }
    }

    public void ReleasePool(int index)
    {
        UpdatePoolState(index, false);
    }

    /// <summary>
    /// With 3 queue spots, the first three calls return children 0, 1 and 2; a fourth call returns
    /// false until ReleasePoolQueue resets the counter.
    /// </summary>
    public bool UsePoolQueue(ref Transform target)
    {
        if (poolQueueCount >= poolQueueMaxCount)
        {
            return false;
        }
        else
        {
            target = poolQueue.GetChild(poolQueueCount);
            poolQueueCount += 1;
            return true;
        }
    }

    /// <summary>
    /// Resets the pool queue counter to zero.
    /// </summary>
    public void ReleasePoolQueue()
    {
        poolQueueCount = 0;
    }



    /// <summary>
    /// Female pool stations come from "bathFemaleArea"; set up like InitPoolState.
    /// </summary>
    private void InitPoolFemaleState()
    {
        poolFemaleState = new List<bool>();
        poolFemaleQueueCount = 0;
        poolFemaleQueueMaxCount = poolFemaleQueue.childCount;
        foreach (Transform item in poolFemaleArea)
        {
            if (item.gameObject.activeSelf)
            {
                poolFemaleState.Add(false);
            }
        }
    }

    /// <summary>
    /// Resizes the female pool list, keeping old flags by index.
    /// </summary>
    private void ReInitPoolFemaleState()
    {
        List<bool> oldStates = new List<bool>(poolFemaleState.ToArray());
        poolFemaleState = new List<bool>();
        foreach (Transform item in poolFemaleArea)
        {
            if (item.gameObject.activeSelf)
            {
                poolFemaleState.Add(false);
            }
        }
        for (int i = 0; i < oldStates.Count; i++)
        {
            poolFemaleState[i] = oldStates[i];
        }
    }

    private int GetIdlePoolFemale()
    {
        List<int> idleIndexes = new List<int>();
        for (int i = 0; i < poolFemaleState.Count; i++)
        {
            if (!poolFemaleState[i])
            {
                idleIndexes.Add(i);
            }
        }
        if (idleIndexes.Count > 0)
        {
            return idleIndexes[UnityEngine.Random.Range(0, idleIndexes.Count)];
        }
        else
        {
            return -1;
        }
    }

    private void UpdatePoolFemaleState(int index, bool state)
    {
        poolFemaleState[index] = state;
    }

    /// <summary>
    /// Uses EquipmentManager index 5, the female bath area's position in equipmentArea.
    /// </summary>
    public bool UsePoolFemale(ref Transform target, ref float time, ref double reward, ref int index)
    {
        int i = GetIdlePoolFemale();
        if (i == -1)
        {
            return false;
        }
        else
        {
            target = poolFemaleArea.GetChild(i);
            time = EquipmentManager.Instance.GetEquipmentTime(5);
            reward = EquipmentManager.Instance.GetIncomePerCustomer(5);
            index = i;
            UpdatePoolFemaleState(i, true);
            return true;
        }
    }

    public void ReleasePoolFemale(int index)
    {
        UpdatePoolFemaleState(index, false);
    }

    /// <summary>
    /// Next female pool queue spot in child order, or false once all spots are handed out.
    /// </summary>
    public bool UsePoolFemaleQueue(ref Transform target)
    {
        if (poolFemaleQueueCount >= poolFemaleQueueMaxCount)
        {
            return false;
        }
        else
        {
            target = poolFemaleQueue.GetChild(poolFemaleQueueCount);
            poolFemaleQueueCount += 1;
            return true;
        }
    }

    public void ReleasePoolFemaleQueue()
    {
        poolFemaleQueueCount = 0;
    }


    /// <summary>
    /// Sauna stations and queue; the queue starts empty with capacity from its child count.
    /// </summary>
    private void InitSaunaState()
    {
        saunaState = new List<bool>();
        saunaQueueCount = 0;
        saunaQueueMaxCount = saunaQueue.childCount;
        foreach (Transform item in saunaArea)
        {
            if (item.gameObject.activeSelf)
            {
                saunaState.Add(false);
            }
        }
    }

    /// <summary>
    /// Resizes the sauna list, keeping old flags by index.
    /// </summary>
    private void ReInitSaunaState()
    {
        List<bool> oldStates = new List<bool>(saunaState.ToArray());
        saunaState = new List<bool>();
        foreach (Transform item in saunaArea)
        {
            if (item.gameObject.activeSelf)
            {
                saunaState.Add(false);
            }
        }
        for (int i = 0; i < oldStates.Count; i++)
        {
            saunaState[i] = oldStates[i];
        }
    }

    private int GetIdleSauna()
    {
        List<int> idleIndexes = new List<int>();
        for (int i = 0; i < saunaState.Count; i++)
        {
            if (!saunaState[i])
            {
                idleIndexes.Add(i);
            }
        }
        if (idleIndexes.Count > 0)
        {
            return idleIndexes[UnityEngine.Random.Range(0, idleIndexes.Count)];
        }
        else
        {
            return -1;
        }
    }

    private void UpdateSaunaState(int index, bool state)
    {
        saunaState[index] = state;
    }

    /// <summary>
    /// Uses EquipmentManager index 2, the sauna position in equipmentArea.
    /// </summary>
    public bool UseSauna(ref Transform target, ref float time, ref double reward, ref int index)
    {
        int i = GetIdleSauna();
        if (i == -1)
        {
            return false;
        }
        else
        {
            target = saunaArea.GetChild(i);
            time = EquipmentManager.Instance.GetEquipmentTime(2);
            reward = EquipmentManager.Instance.GetIncomePerCustomer(2);
            index = i;
            UpdateSaunaState(i, true);
            return true;
        }
    }

    public void ReleaseSauna(int index)
    {
        UpdateSaunaState(index, false);
    }

    /// <summary>
    /// Next sauna queue spot in child order, or false when full.
    /// </summary>
    public bool UseSaunaQueue(ref Transform target)
    {
        if (saunaQueueCount >= saunaQueueMaxCount)
        {
            return false;
        }
        else
        {
            target = saunaQueue.GetChild(saunaQueueCount);
            saunaQueueCount += 1;
            return true;
        }
    }

    public void ReleaseSaunaQueue()
    {
        saunaQueueCount = 0;
    }



    /// <summary>
    /// Female sauna stations and queue, set up like InitSaunaState.
    /// </summary>
    private void InitSaunaFemaleState()
    {
        saunaFemaleState = new List<bool>();
        saunaFemaleQueueCount = 0;
        saunaFemaleQueueMaxCount = saunaFemaleQueue.childCount;
        foreach (Transform item in saunaFemaleArea)
        {
            if (item.gameObject.activeSelf)
            {
                saunaFemaleState.Add(false);
            }
        }
    }

    /// <summary>
    /// Resizes the female sauna list, keeping old flags by index.
    /// </summary>
    private void ReInitSaunaFemaleState()
    {
        List<bool> oldStates = new List<bool>(saunaFemaleState.ToArray());
        saunaFemaleState = new List<bool>();
        foreach (Transform item in saunaFemaleArea)
        {
            if (item.gameObject.activeSelf)
            {
                saunaFemaleState.Add(false);
            }
        }
        for (int i = 0; i < oldStates.Count; i++)
        {
            saunaFemaleState[i] = oldStates[i];
        }
    }

    private int GetIdleSaunaFemale()
    {
        List<int> idleIndexes = new List<int>();
        for (int i = 0; i < saunaFemaleState.Count; i++)
        {
            if (!saunaFemaleState[i])
            {
                idleIndexes.Add(i);
            }
        }
        if (idleIndexes.Count > 0)
        {
            return idleIndexes[UnityEngine.Random.Range(0, idleIndexes.Count)];
        }
        else
        {
            return -1;
        }
    }

    private void UpdateSaunaFemaleState(int index, bool state)
    {
        saunaFemaleState[index] = state;
    }

    /// <summary>
    /// Uses EquipmentManager index 6, the female sauna position in equipmentArea.
    /// </summary>
    public bool UseSaunaFemale(ref Transform target, ref float time, ref double reward, ref int index)
    {
        int i = GetIdleSaunaFemale();
        if (i == -1)
        {
            return false;
        }
        else
        {
            target = saunaFemaleArea.GetChild(i);
            time = EquipmentManager.Instance.GetEquipmentTime(6);
            reward = EquipmentManager.Instance.GetIncomePerCustomer(6);
            index = i;
            UpdateSaunaFemaleState(i, true);
            return true;
        }
    }

    public void ReleaseSaunaFemale(int index)
    {
        UpdateSaunaFemaleState(index, false);
    }

    /// <summary>
    /// Next female sauna queue spot in child order, or false when full.
    /// </summary>
    public bool UseSaunaFemaleQueue(ref Transform target)
    {
        if (saunaFemaleQueueCount >= saunaFemaleQueueMaxCount)
        {
            return false;
        }
        else
        {
            target = saunaFemaleQueue.GetChild(saunaFemaleQueueCount);
            saunaFemaleQueueCount += 1;
            return true;
        }
    }

    public void ReleaseSaunaFemaleQueue()
    {
        saunaFemaleQueueCount = 0;
    }


    /// <summary>
    /// Rub stations and queue; the queue starts empty with capacity from its child count.
    /// </summary>
    private void InitRubState()
    {
        rubState = new List<bool>();
        rubQueueCount = 0;
        rubQueueMaxCount = rubQueue.childCount;
        foreach (Transform item in rubArea)
        {
            if (item.gameObject.activeSelf)
            {
                rubState.Add(false);
            }
        }
    }

    /// <summary>
    /// Resizes the rub list, keeping old flags by index.
    /// </summary>
    private void ReInitRubState()
    {
        List<bool> oldStates = new List<bool>(rubState.ToArray());
        rubState = new List<bool>();
        foreach (Transform item in rubArea)
        {
            if (item.gameObject.activeSelf)
            {
                rubState.Add(false);
            }
        }
        for (int i = 0; i < oldStates.Count; i++)
        {
            rubState[i] = oldStates[i];
        }
    }

    private int GetIdleRub()
    {
        List<int> idleIndexes = new List<int>();
        for (int i = 0; i < rubState.Count; i++)
        {
            if (!rubState[i])
            {
                idleIndexes.Add(i);
            }
        }
        if (idleIndexes.Count > 0)
        {
            return idleIndexes[UnityEngine.Random.Range(0, idleIndexes.Count)];
        }
        else
        {
            return -1;
        }
    }

    private void UpdateRubState(int index, bool state)
    {
        rubState[index] = state;
    }

    /// <summary>
    /// Uses EquipmentManager index 3, the rub area's position in equipmentArea.
    /// </summary>
    public bool UseRub(ref Transform target, ref float time, ref double reward, ref int index)
    {
        int i = GetIdleRub();
        if (i == -1)
        {
            return false;
        }
        else
        {
            target = rubArea.GetChild(i);
            time = EquipmentManager.Instance.GetEquipmentTime(3);
            reward = EquipmentManager.Instance.GetIncomePerCustomer(3);
            index = i;
            UpdateRubState(i, true);
            return true;
        }
    }

    public void ReleaseRub(int index)
    {
        UpdateRubState(index, false);
    }

    /// <summary>
    /// Next rub queue spot in child order, or false when full.
    /// </summary>
    public bool UseRubQueue(ref Transform target)
    {
        if (rubQueueCount >= rubQueueMaxCount)
        {
            return false;
        }
        else
        {
            target = rubQueue.GetChild(rubQueueCount);
            rubQueueCount += 1;
            return true;
        }
    }

    public void ReleaseRubQueue()
    {
        rubQueueCount = 0;
    }



    /// <summary>
    /// Female rub stations and queue, set up like InitRubState.
    /// </summary>
    private void InitRubFemaleState()
    {
        rubFemaleState = new List<bool>();
        rubFemaleQueueCount = 0;
        rubFemaleQueueMaxCount = rubFemaleQueue.childCount;
        foreach (Transform item in rubFemaleArea)
        {
            if (item.gameObject.activeSelf)
            {
                rubFemaleState.Add(false);
            }
        }
    }

    /// <summary>
    /// Resizes the female rub list, keeping old flags by index.
    /// </summary>
    private void ReInitRubFemaleState()
    {
        List<bool> oldStates = new List<bool>(rubFemaleState.ToArray());
        rubFemaleState = new List<bool>();
        foreach (Transform item in rubFemaleArea)
        {
            if (item.gameObject.activeSelf)
            {
                rubFemaleState.Add(false);
            }
        }
        for (int i = 0; i < oldStates.Count; i++)
        {
            rubFemaleState[i] = oldStates[i];
        }
    }

    private int GetIdleRubFemale()
    {
        List<int> idleIndexes = new List<int>();
        for (int i = 0; i < rubFemaleState.Count; i++)
        {
            if (!rubFemaleState[i])
            {
                idleIndexes.Add(i);
            }
        }
        if (idleIndexes.Count > 0)
        {
            return idleIndexes[UnityEngine.Random.Range(0, idleIndexes.Count)];
        }
        else
        {
            return -1;
        }
    }

    private void UpdateRubFemaleState(int index, bool state)
    {
        rubFemaleState[index] = state;
    }

    /// <summary>
    /// Uses EquipmentManager index 7, the female rub area's position in equipmentArea.
    /// </summary>
    public bool UseRubFemale(ref Transform target, ref float time, ref double reward, ref int index)
    {
        int i = GetIdleRubFemale();
        if (i == -1)
        {
            return false;
        }
        else
        {
            target = rubFemaleArea.GetChild(i);
            time = EquipmentManager.Instance.GetEquipmentTime(7);
            reward = EquipmentManager.Instance.GetIncomePerCustomer(7);
            index = i;
            UpdateRubFemaleState(i, true);
            return true;
        }
    }

    public void ReleaseRubFemale(int index)
    {
        UpdateRubFemaleState(index, false);
    }

    /// <summary>
    /// Next female rub queue spot in child order, or false when full.
    /// </summary>
    public bool UseRubFemaleQueue(ref Transform target)
    {
        if (rubFemaleQueueCount >= rubFemaleQueueMaxCount)
        {
            return false;
        }
        else
        {
            target = rubFemaleQueue.GetChild(rubFemaleQueueCount);
            rubFemaleQueueCount += 1;
            return true;
        }
    }

    public void ReleaseRubFemaleQueue()
    {
        rubFemaleQueueCount = 0;
    }

    /// <summary>
    /// Buffet stations and queue; the queue starts empty with capacity from its child count.
    /// </summary>
    private void InitBuffetState()
    {
        buffetState = new List<bool>();
        buffetQueueCount = 0;
        buffetQueueMaxCount = buffetQueue.childCount;
        foreach (Transform item in buffetArea)
        {
            if (item.gameObject.activeSelf)
            {
                buffetState.Add(false);
            }
        }
    }

    /// <summary>
    /// Resizes the buffet list, keeping old flags by index.
    /// </summary>
    private void ReInitBuffetState()
    {
        List<bool> oldStates = new List<bool>(buffetState.ToArray());
        buffetState = new List<bool>();
        foreach (Transform item in buffetArea)
        {
            if (item.gameObject.activeSelf)
            {
                buffetState.Add(false);
            }
        }
        for (int i = 0; i < oldStates.Count; i++)
        {
            buffetState[i] = oldStates[i];
        }
    }

    private int GetIdleBuffet()
    {
        List<int> idleIndexes = new List<int>();
        for (int i = 0; i < buffetState.Count; i++)
        {
            if (!buffetState[i])
            {
                idleIndexes.Add(i);
            }
        }
        if (idleIndexes.Count > 0)
        {
            return idleIndexes[UnityEngine.Random.Range(0, idleIndexes.Count)];
        }
        else
        {
            return -1;
        }
    }

    private void UpdateBuffetState(int index, bool state)
    {
        buffetState[index] = state;
    }

    /// <summary>
    /// Uses EquipmentManager index 8, the buffet position in equipmentArea.
    /// </summary>
    public bool UseBuffet(ref Transform target, ref float time, ref double reward, ref int index)
    {
        int i = GetIdleBuffet();
        if (i == -1)
        {
            return false;
        }
        else
        {
            target = buffetArea.GetChild(i);
            time = EquipmentManager.Instance.GetEquipmentTime(8);
            reward = EquipmentManager.Instance.GetIncomePerCustomer(8);
            index = i;
            UpdateBuffetState(i, true);
            return true;
        }
    }

    public void ReleaseBuffet(int index)
    {
        UpdateBuffetState(index, false);
    }

    /// <summary>
    /// Next buffet queue spot in child order, or false when full.
    /// </summary>
    public bool UseBuffetQueue(ref Transform target)
    {
        if (buffetQueueCount >= buffetQueueMaxCount)
        {
            return false;
        }
        else
        {
            target = buffetQueue.GetChild(buffetQueueCount);
            buffetQueueCount += 1;
            return true;
        }
    }

    public void ReleaseBuffetQueue()
    {
        buffetQueueCount = 0;
    }



    /// <summary>
    /// Sweating stations and queue; the queue starts empty with capacity from its child count.
    /// </summary>
    private void InitSweatingState()
    {
        sweatingState = new List<bool>();
        sweatingQueueCount = 0;
        sweatingQueueMaxCount = sweatingQueue.childCount;
        foreach (Transform item in sweatingArea)
        {
            if (item.gameObject.activeSelf)
            {
                sweatingState.Add(false);
            }
        }
    }

    /// <summary>
    /// Resizes the sweating list, keeping old flags by index.
    /// </summary>
    private void ReInitSweatingState()
    {
        List<bool> oldStates = new List<bool>(sweatingState.ToArray());
        sweatingState = new List<bool>();
        foreach (Transform item in sweatingArea)
        {
            if (item.gameObject.activeSelf)
            {
                sweatingState.Add(false);
            }
        }
        for (int i = 0; i < oldStates.Count; i++)
        {
            sweatingState[i] = oldStates[i];
        }
    }

    private int GetIdleSweating()
    {
        List<int> idleIndexes = new List<int>();
        for (int i = 0; i < sweatingState.Count; i++)
        {
            if (!sweatingState[i])
            {
                idleIndexes.Add(i);
            }
        }
        if (idleIndexes.Count > 0)
        {
            return idleIndexes[UnityEngine.Random.Range(0, idleIndexes.Count)];
        }
        else
        {
            return -1;
        }
    }

    private void UpdateSweatingState(int index, bool state)
    {
        sweatingState[index] = state;
    }

    /// <summary>
    /// Uses EquipmentManager index 9, the sweating area's position in equipmentArea.
    /// </summary>
    public bool UseSweating(ref Transform target, ref float time, ref double reward, ref int index)
    {
        int i = GetIdleSweating();
        if (i == -1)
        {
            return false;
        }
        else
        {
            target = sweatingArea.GetChild(i);
            time = EquipmentManager.Instance.GetEquipmentTime(9);
            reward = EquipmentManager.Instance.GetIncomePerCustomer(9);
            index = i;
            UpdateSweatingState(i, true);
            return true;
        }
    }

    public void ReleaseSweating(int index)
    {
        UpdateSweatingState(index, false);
    }

    /// <summary>
    /// Next sweating queue spot in child order, or false when full.
    /// </summary>
    public bool UseSweatingQueue(ref Transform target)
    {
        if (sweatingQueueCount >= sweatingQueueMaxCount)
        {
            return false;
        }
        else
        {
            target = sweatingQueue.GetChild(sweatingQueueCount);
            sweatingQueueCount += 1;
            return true;
        }
    }

    public void ReleaseSweatingQueue()
    {
        sweatingQueueCount = 0;
    }



    /// <summary>
    /// Spa stations and queue; the queue starts empty with capacity from its child count.
    /// </summary>
    private void InitSpaState()
    {
        spaState = new List<bool>();
        spaQueueCount = 0;
        spaQueueMaxCount = spaQueue.childCount;
        foreach (Transform item in spaArea)
        {
            if (item.gameObject.activeSelf)
            {
                spaState.Add(false);
            }
        }
    }

    /// <summary>
    /// Resizes the spa list, keeping old flags by index.
    /// </summary>
    private void ReInitSpaState()
    {
        List<bool> oldStates = new List<bool>(spaState.ToArray());
        spaState = new List<bool>();
        foreach (Transform item in spaArea)
        {
            if (item.gameObject.activeSelf)
            {
                spaState.Add(false);
            }
        }
        for (int i = 0; i < oldStates.Count; i++)
        {
            spaState[i] = oldStates[i];
        }
    }

    private int GetIdleSpa()
    {
        List<int> idleIndexes = new List<int>();
        for (int i = 0; i < spaState.Count; i++)
        {
            if (!spaState[i])
            {
                idleIndexes.Add(i);
            }
        }
        if (idleIndexes.Count > 0)
        {
            return idleIndexes[UnityEngine.Random.Range(0, idleIndexes.Count)];
        }
        else
        {
            return -1;
        }
    }

    private void UpdateSpaState(int index, bool state)
    {
        spaState[index] = state;
    }

    /// <summary>
    /// Uses EquipmentManager index 10, the spa position in equipmentArea.
    /// </summary>
    public bool UseSpa(ref Transform target, ref float time, ref double reward, ref int index)
    {
        int i = GetIdleSpa();
        if (i == -1)
        {
            return false;
        } else
        {
            target = spaArea.GetChild(i);
            time = EquipmentManager.Instance.GetEquipmentTime(10);
            reward = EquipmentManager.Instance.GetIncomePerCustomer(10);
            index = i;
            UpdateSpaState(i, true);
            return true;
        }
    }

    public void ReleaseSpa(int index)
    {
        UpdateSpaState(index, false);
    }

    /// <summary>
    /// Next spa queue spot in child order, or false when full.
    /// </summary>
    public bool UseSpaQueue(ref Transform target)
    {
        if (spaQueueCount >= spaQueueMaxCount)
        {
            return false;
        }
        else
        {
            target = spaQueue.GetChild(spaQueueCount);
            spaQueueCount += 1;
            return true;
        }
    }

    public void ReleaseSpaQueue()
    {
        spaQueueCount = 0;
    }


    
    /// <summary>
    /// Cinema stations and queue; the queue starts empty with capacity from its child count.
    /// </summary>
    private void InitCinemaState()
    {
        cinemaState = new List<bool>();
        cinemaQueueCount = 0;
        cinemaQueueMaxCount = cinemaQueue.childCount;
        foreach (Transform item in cinemaArea)
        {
            if (item.gameObject.activeSelf)
            {
                cinemaState.Add(false);
            }
        }
    }

    /// <summary>
    /// Resizes the cinema list, keeping old flags by index.
    /// </summary>
    private void ReInitCinemaState()
    {
        List<bool> oldStates = new List<bool>(cinemaState.ToArray());
        cinemaState = new List<bool>();
        foreach (Transform item in cinemaArea)
        {
            if (item.gameObject.activeSelf)
            {
                cinemaState.Add(false);
            }
        }
        for (int i = 0; i < oldStates.Count; i++)
        {
            cinemaState[i] = oldStates[i];
        }
    }

    private int GetIdleCinema()
    {
        List<int> idleIndexes = new List<int>();
        for (int i = 0; i < cinemaState.Count; i++)
        {
            if (!cinemaState[i])
            {
                idleIndexes.Add(i);
            }
        }
        if (idleIndexes.Count > 0)
        {
            return idleIndexes[UnityEngine.Random.Range(0, idleIndexes.Count)];
        }
        else
        {
            return -1;
        }
    }

    private void UpdateCinemaState(int index, bool state)
    {
        cinemaState[index] = state;
    }

    /// <summary>
    /// Uses EquipmentManager index 11, the cinema position in equipmentArea.
    /// </summary>
    public bool UseCinema(ref Transform target, ref float time, ref double reward, ref int index)
    {
        int i = GetIdleCinema();
        if (i == -1)
        {
            return false;
        }
        else
        {
            target = cinemaArea.GetChild(i);
            time = EquipmentManager.Instance.GetEquipmentTime(11);
            reward = EquipmentManager.Instance.GetIncomePerCustomer(11);
            index = i;
            UpdateCinemaState(i, true);
            return true;
        }
    }

    public void ReleaseCinema(int index)
    {
        UpdateCinemaState(index, false);
    }

    /// <summary>
    /// Next cinema queue spot in child order, or false when full.
    /// </summary>
    public bool UseCinemaQueue(ref Transform target)
    {
        if (cinemaQueueCount >= cinemaQueueMaxCount)
        {
            return false;
        }
        else
        {
            target = cinemaQueue.GetChild(cinemaQueueCount);
            cinemaQueueCount += 1;
            return true;
        }
    }

    public void ReleaseCinemaQueue()
    {
        cinemaQueueCount = 0;
    }



    /// <summary>
    /// Chess stations and queue; the queue starts empty with capacity from its child count.
    /// </summary>
    private void InitChessState()
    {
        chessState = new List<bool>();
        chessQueueCount = 0;
        chessQueueMaxCount = chessQueue.childCount;
        foreach (Transform item in chessArea)
        {
            if (item.gameObject.activeSelf)
            {
                chessState.Add(false);
            }
        }
    }

    /// <summary>
    /// Resizes the chess list, keeping old flags by index.
    /// </summary>
    private void ReInitChessState()
    {
        List<bool> oldStates = new List<bool>(chessState.ToArray());
        chessState = new List<bool>();
        foreach (Transform item in chessArea)
        {
            if (item.gameObject.activeSelf)
            {
                chessState.Add(false);
            }
        }
        for (int i = 0; i < oldStates.Count; i++)
        {
            chessState[i] = oldStates[i];
        }
    }

    private int GetIdleChess()
    {
        List<int> idleIndexes = new List<int>();
        for (int i = 0; i < chessState.Count; i++)
        {
            if (!chessState[i])
            {
                idleIndexes.Add(i);
            }
        }
        if (idleIndexes.Count > 0)
        {
            return idleIndexes[UnityEngine.Random.Range(0, idleIndexes.Count)];
        }
        else
        {
            return -1;
        }
    }

    private void UpdateChessState(int index, bool state)
    {
        chessState[index] = state;
    }

    /// <summary>
    /// Uses EquipmentManager index 12, the last position in equipmentArea.
    /// </summary>
    public bool UseChess(ref Transform target, ref float time, ref double reward, ref int index)
    {
        int i = GetIdleChess();
        if (i == -1)
        {
            return false;
        }
        else
        {
            target = chessArea.GetChild(i);
            time = EquipmentManager.Instance.GetEquipmentTime(12);
            reward = EquipmentManager.Instance.GetIncomePerCustomer(12);
            index = i;
            UpdateChessState(i, true);
            return true;
        }
    }

    public void ReleaseChess(int index)
    {
        UpdateChessState(index, false);
    }

    /// <summary>
    /// Next chess queue spot in child order, or false when full.
    /// </summary>
    public bool UseChessQueue(ref Transform target)
    {
        if (chessQueueCount >= chessQueueMaxCount)
        {
            return false;
        }
        else
        {
            target = chessQueue.GetChild(chessQueueCount);
            chessQueueCount += 1;
            return true;
        }
    }

    public void ReleaseChessQueue()
    {
        chessQueueCount = 0;
    }

    

    /// <summary>
    /// type 1 picks a random walking exit, type 2 a random car exit, and any other value falls back
    /// to a walking exit. The parent must have at least one child.
    /// </summary>
    public Transform GetLeaveTarget(int type)
    {
        if (type == 1)
        {
            return walkLeaveArea.GetChild(UnityEngine.Random.Range(0, walkLeaveArea.childCount));
        } else if (type == 2)
        {
            return carLeaveArea.GetChild(UnityEngine.Random.Range(0, carLeaveArea.childCount));
        } else
        {
            return walkLeaveArea.GetChild(UnityEngine.Random.Range(0, walkLeaveArea.childCount));
        }
    }

    /// <summary>
    /// Same type mapping as GetLeaveTarget, for spawn points: 1 walking, 2 car, anything else
    /// walking.
    /// </summary>
    public Transform GetBirthTarget(int type)
    {
        if (type == 1)
        {
            return walkBirthArea.GetChild(UnityEngine.Random.Range(0, walkBirthArea.childCount));
        }
        else if (type == 2)
        {
            return carBirthArea.GetChild(UnityEngine.Random.Range(0, carBirthArea.childCount));
        } else
        {
            return walkBirthArea.GetChild(UnityEngine.Random.Range(0, walkBirthArea.childCount));
        }
    }

    /// <summary>
    /// Sums the customers waiting in every reception queue plus the shower and pool queues; the
    /// other facility queues are not included. Example: reception queues [2, 1] with shower 3 and
    /// pool 0 give 6.
    /// </summary>
    public int GetInWaitCount()
    {
        int count = 0;
        foreach (var item in receptionQueueCount)
        {
            count += item;
        }
        count += showerQueueCount;
        count += poolQueueCount;
        return count;
    }
}
