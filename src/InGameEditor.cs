/*
 * Runs an in-game block editor on a BlockTerrain. Each frame, Update reads the keyboard and mouse
 * and raycasts the terrain to place a selection cube. It previews line or flood-fill selections
 * with pooled cube objects, and on left-button release it sets, removes or triggers blocks along
 * the chosen path. Changed chunks are saved and queued for rebuild, together with their visible
 * neighbours, through RebuildChunks; blocks reported by the terrain's ModifiedBlocksReceived event
 * reach the same route after a round trip through a byte stream. Update also steers the camera
 * target and handles wall height, quicksave and quickload, while OnGUI draws the status line, the
 * level and texture pickers and the material grid.
 */
using NWCommon;
using NWCommon.Container;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class InGameEditor : MonoBehaviour
{
    public BlockTerrain terrain;
    public GameObject selectionCubePrefab;
    /// <summary>
    /// Shared material of the selection cube prefab. Update retints it each frame to show the
    /// current mode, and the pooled preview cubes cloned from the prefab pick up the same tint.
    /// </summary>
    private Material selectionCubeMaterial;

    /// <summary>
    /// Status text drawn by OnGUI while displaytime, reduced by Time.deltaTime on each OnGUI call,
    /// stays above zero.
    /// </summary>
    private string message = "Started";
    private float displaytime = 10.0f;

    public bool hasControl = true;
    public bool editMode = true;
    public bool defaultPositionOnStart = true;
    public bool autoSaveOnExit = true;
    /// <summary>
    /// Screen-pixel position of the last middle-drag step; leftMouseStart is instead a world block
    /// position taken from the raycast, and rightMouseStart is the last right-drag step in pixels.
    /// </summary>
    private Vector3 middleMouseStart = Vector3.zero;
    private Vector3 leftMouseStart = Vector3.zero;
    private Vector3 rightMouseStart = Vector3.zero;

    private Vector3 cameraStart;
    /// <summary>
    /// Yaw and pitch in degrees, rebuilt into activeTarget's rotation each frame under hasControl;
    /// camDistance is the absolute height the target eases towards, not a distance to the terrain.
    /// </summary>
    private float roty;
    private float camDistance = 32.0f;
    private float rotx = 60.0f;
    public float keyspeed = 10.0f;
    /// <summary>
    /// Index into terrain.materials.blockTypes of the block that placement uses; set by Space and
    /// by the material grid.
    /// </summary>
    private int material = 3;

    /// <summary>
    /// M and grid clicks write only the NextUpdate flag, and Update copies it into
    /// showMaterialScreen at its end, so a change takes effect on the following frame.
    /// </summary>
    internal bool showMaterialScreen = false;
    internal bool showMaterialScreenNextUpdate = false;
    internal bool showConfigScreen = false;
    public Transform activeTarget = null;
    /// <summary>
    /// Preview cubes currently shown; ClearPreviewObjectPool moves them into the pool of
    /// deactivated cubes for GetPreviewObject to reuse.
    /// </summary>
    private List<GameObject> showObjects = new List<GameObject>();
    private Queue<GameObject> showObjectsPool = new Queue<GameObject>();
    private Vector3 lastPos = Vector3.zero;
    /// <summary>
    /// Offset from the line start to the cursor block, shown by OnGUI while dragging and zeroed on
    /// release.
    /// </summary>
    private Vector3 curLineLength = Vector3.zero;
    private List<Touple<MemoryStream, List<Chunk>>> undoSteps = new List<Touple<MemoryStream, List<Chunk>>>();
    private int undoRedoPointer = -1;
    /// <summary>
    /// Number of blocks stacked upward at each line point, kept in 0..64 by the keypad handlers; 0
    /// places nothing and is reset to 1 after a release.
    /// </summary>
    private int wallHeight = 1;
    public Vector2 scrollPosition = Vector2.zero;
    public Vector2 scrollPosition2 = Vector2.zero;
    /// <summary>
    /// Level files listed by the config screen, reloaded each time C is pressed.
    /// </summary>
    private string[] files = new string[] { };

    /// <summary>
    /// When set, replaces the default listing of *.dcda files in the working directory.
    /// </summary>
    public delegate string[] ListFilesMethod();
    public ListFilesMethod listFileCallBack;

    /// <summary>
    /// When set, QuickLoad passes it terrain.filename and returns without touching the terrain
    /// itself; the returned bool is ignored.
    /// </summary>
    public delegate bool LoadProjectMethod(String projectName);
    public LoadProjectMethod loadProjectCallBack;

    /// <summary>
    /// When set, QuickSave skips its own zip backup and uses the returned path in the status
    /// message; returning null suppresses the message.
    /// </summary>
    public delegate String QuickSaveMethod();
    public QuickSaveMethod quickSaveCallBack;

    /// <summary>
    /// Raised with the path of a .png clicked in the config screen's texture list.
    /// </summary>
    public event EventHandler<EventArgs<string>> TextureLoaded;

    // Use this for initialization
    void Start()
    {
        // Cached once so Update can retint the selection cube without looking up the renderer
        // every frame.
        this.selectionCubeMaterial = this.selectionCubePrefab.GetComponentInChildren<Renderer>().sharedMaterial;
        // Only in edit mode with control does the main camera become the target; otherwise
        // activeTarget keeps whatever was assigned, and Update and OnGUI still read it.
        if (editMode && hasControl)
        {
            this.activeTarget = Camera.main.transform;
            terrain.activeTarget = activeTarget;

            if (defaultPositionOnStart)
            {
                this.activeTarget.position = new Vector3(0, 40.0f, 0);
                // A 60 degree pitch matches the initial rotx, so the first Update does not snap
                // the view.
                this.activeTarget.localRotation = Quaternion.AngleAxis(60.0f, new Vector3(1, 0, 0));
            }
        }
        this.terrain.ModifiedBlocksReceived += new BlockTerrain.ModifiedBlocksHandler(terrain_ModifiedBlocksReceived);
    }

    /// <summary>
    /// Decodes a stream laid out as an Int32 count followed by that many records of a vector
    /// position and an Int32 material. Each block is applied with SetBlockReal and its type's
    /// PostSetOrRemove, and then the distinct visible chunks touched are rebuilt. Example: a count
    /// of 2 whose blocks both land in visible chunk A gives visitedChunks = [A], so A is rebuilt
    /// once.
    /// </summary>
    void ModifyStreamReceived(object sender, EventArgs<byte[]> e)
    {
        MemoryStream blockStream = new MemoryStream();
        blockStream.Write(e.Value, 0, e.Value.Length);
        // Rewinds after writing so reading starts at the count.
        blockStream.Position = 0;

        List<Chunk> visitedChunks = new List<Chunk>();
        int count = StreamHelpers.ReadInt32(blockStream);
        for (int i = 0; i < count; i++)
        {
            Vector3 pos = StreamHelpers.ReadVector(blockStream);
            int mat = StreamHelpers.ReadInt32(blockStream);

            var chunk = this.terrain.SetBlockReal(pos, mat);
            // The material value indexes blockTypes directly, so it must be a valid index.
            BlockBase block = this.terrain.materials.blockTypes[mat];
            block.PostSetOrRemove(chunk, pos, true);
            if (chunk != null && (!visitedChunks.Contains(chunk)) && this.terrain.visibleChunks.Contains(chunk.mChunkIndex))
            {
                visitedChunks.Add(chunk);
            }
        }
        RebuildChunks(visitedChunks);
    }

    /// <summary>
    /// Serialises the event's queue of position and material pairs into the layout
    /// ModifyStreamReceived reads, then hands the bytes straight to it. The queue is emptied in the
    /// process.
    /// </summary>
    public void terrain_ModifiedBlocksReceived(object sender, EventArgs<Queue<Touple<Vector3, int>>> e)
    {
        MemoryStream blockStream = new MemoryStream();
        Queue<Touple<Vector3, int>> modifiedBlocks = e.Value;
        // The count is written before draining, because each Dequeue lowers Count.
        StreamHelpers.WriteInt32(blockStream, modifiedBlocks.Count);
        while (modifiedBlocks.Count > 0)
        {
            var block = modifiedBlocks.Dequeue();
            StreamHelpers.WriteVector(blockStream, block.mA);
            StreamHelpers.WriteInt32(blockStream, block.mB);
        }
        byte[] buffer = StreamHelpers.GetBytes(blockStream);
        this.ModifyStreamReceived(null, new EventArgs<byte[]>(buffer));
    }

    /// <summary>
    /// Changes the sky colour and requeues each visible chunk in the Lighted state for recolouring.
    /// Chunks in other states, or ones AddChunkToProcessQueue refuses, keep their state.
    /// </summary>
    private void OnSetColor(Color color)
    {
        this.terrain.SkyColor = color;
        foreach (long key in terrain.visibleChunks)
        {
            Chunk chunk = terrain.mChunkHashMap[key];
            if (chunk.CurrentChunkState == Chunk.ChunkState.Lighted && terrain.AddChunkToProcessQueue(chunk, true))
                chunk.CurrentChunkState = Chunk.ChunkState.WaitingForRecolor;
        }
    }

    private void OnGetColor(ColorPicker picker)
    {
        picker.NotifyColor(this.terrain.SkyColor);
    }

    // Update is called once per frame
    void Update()
    {
        // Outside edit mode nothing is handled, including camera movement.
        if (!editMode)
            return;

        if (Input.GetKeyDown(KeyCode.M) && !this.showConfigScreen)
        {
            this.showMaterialScreenNextUpdate = !this.showMaterialScreen;
        }
        // C toggles the config screen only while the material grid is closed, and reloads the file
        // list on both opening and closing.
        if (Input.GetKeyDown(KeyCode.C) && !this.showMaterialScreen)
        {
            this.showConfigScreen = !this.showConfigScreen;
            if (listFileCallBack == null)
            {
                files = ApplicationStorage.GetDirectoryFiles("./", "*.dcda");
            }
            else
            {
                files = listFileCallBack();
            }
        }


        // While the config screen is open, the rest of Update is skipped, including camera input,
        // hotkeys and the material-screen flag copy at the end.
        if (this.showConfigScreen)
            return;

        // pipette stays true unless the aimed block itself is selected. When it is false, the
        // release handler uses the block already at each path position, either firing its trigger
        // or passing pipette false to SetOrRemove.
        Boolean pipette = true;

        Boolean invert = false;
        Boolean trigger = false;
        // Later checks overwrite earlier tints, so F's blue wins over Shift's red, which wins over
        // Alt's yellow; white means plain placement.
        this.selectionCubeMaterial.SetColor("_TintColor", new Color(1, 1, 1, 0.1f));
        if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
        {
            this.selectionCubeMaterial.SetColor("_TintColor", new Color(1, 1, 0, 0.1f));
            invert = true;
        }
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            this.selectionCubeMaterial.SetColor("_TintColor", new Color(1, 0, 0, 0.1f));
            trigger = true;
        }
        if (Input.GetKey(KeyCode.F))
        {
            this.selectionCubeMaterial.SetColor("_TintColor", new Color(0, 0, 1, 0.1f));
        }

        RaycastHit hit = new RaycastHit();
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        Vector3 pos = Vector3.zero;
        bool renderSelectionArea = false;
        // The raycast reaches 100 units and is skipped while the material grid is open; with no
        // hit, pos stays at zero and renderSelectionArea stays false.
        if (!this.showMaterialScreen && terrain.Raycast(ray, out hit, 100.0f, false, true))
        {
            renderSelectionArea = true;
            //If the hit block is a trigger or shift, alt or spacebar is pressed, select the block
            //inside the hit face. Otherwise place outside the face, into air.
            float norm = -0.05f;
            // Stepping 0.05 against the normal moves the point into the hit block before flooring.
            // Example: a top-face hit on the block at y=3 gives hit.point.y = 4.0 and normal
            // (0,1,0), and 4.0 - 0.05 floors to 3.
            Vector3 normal = hit.normal * norm;
            pos = new Vector3(Mathf.FloorToInt(hit.point.x + normal.x), Mathf.FloorToInt(hit.point.y + normal.y), Mathf.FloorToInt(hit.point.z + normal.z));

            bool placeOutside = true;
            // GetBlock takes terrain-local coordinates, hence the subtraction; pos itself stays in
            // world space for the selection cube.
            int mat = terrain.GetBlock(pos - terrain.transform.position);
            BlockBase block = terrain.materials.blockTypes[mat];
            if (block != null)
            {
                if (block.IsTrigger || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.Space))
                {
                    pipette = false;
                    // Green marks a trigger block aimed at with no modifier held, which a release
                    // will fire.
                    if (block.IsTrigger && (!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift) && !Input.GetKey(KeyCode.LeftAlt) && !Input.GetKey(KeyCode.RightAlt) && !Input.GetKey(KeyCode.Space)))
                    {
                        this.selectionCubeMaterial.SetColor("_TintColor", new Color(0, 1, 0, 0.1f));
                    }
                    placeOutside = false;
                }
            }

            if (placeOutside)
            {
                //place at intended position here
                norm = 0.1f;
                // Stepping 0.1 along the normal lands in the neighbouring cell: the same top-face
                // hit gives 4.0 + 0.1, which floors to 4.
                normal = hit.normal * norm;
                pos = new Vector3(Mathf.FloorToInt(hit.point.x + normal.x), Mathf.FloorToInt(hit.point.y + normal.y), Mathf.FloorToInt(hit.point.z + normal.z));
            }

            selectionCubePrefab.transform.position = pos;
        }

        // The line start is recorded only when the press lands on terrain.
        if (renderSelectionArea && Input.GetMouseButtonDown(0))
        {
            this.leftMouseStart = pos;
        }
        // While the button is held, the previous preview goes back to the pool and the Bresenham
        // line from the start to the cursor is redrawn, with wallHeight cubes stacked at each
        // point.
        if (Input.GetMouseButton(0) && this.lastPos != pos)
        {
            Bresenham3D plotter = new Bresenham3D(this.leftMouseStart, pos);
            // mb is null if the selected material is not a MeshBlock; it is never used afterwards.
            MeshBlock mb = this.terrain.materials.blockTypes[material] as MeshBlock;
            curLineLength = pos - this.leftMouseStart;
            ClearPreviewObjectPool();
            foreach (Vector3 p in plotter)
            {
                for (int i = 0; i < wallHeight; i++)
                {
                    GameObject lastGo = GetPreviewObject();
                    lastGo.transform.position = p + Vector3.up * i;
                    this.showObjects.Add(lastGo);
                }
            }
        }
        // F previews the flood-fill area with the same pooled cubes; the limit of 200 counts cells
        // the fill dequeues, not cubes placed.
        if (renderSelectionArea && Input.GetKey(KeyCode.F) && this.lastPos != pos)
        {
            ClearPreviewObjectPool();
            int maxObjCount = 200;
            Vector3 seedPos = pos - terrain.transform.position;
            int seedMat = terrain.GetBlock(seedPos);
            List<int> validMats = new List<int> { seedMat };
            // With R, the walk goes down at most 128 cells to the first non-zero material. The
            // fill restarts one cell above it and collects only that material, while still
            // spreading through cells of the original seed's material.
            if (Input.GetKey(KeyCode.R))
            {
                //Select connected materials
                int cnt = 128;
                int mat = 0;
                Vector3 tsp = seedPos;
                while (mat == 0 && cnt > 0)
                {
                    tsp += Vector3.down;
                    mat = terrain.GetBlock(tsp);
                    cnt--;
                }
                seedPos = tsp + Vector3.up;
                validMats.Clear();
                validMats.Add(mat);
            }
            List<Vector3> posList = GetFloodedPosList(seedPos, maxObjCount, seedMat, validMats);
            foreach (Vector3 p in posList)
            {
                GameObject go = GetPreviewObject();
                // Flood positions are terrain-local, so the terrain position is added back for
                // display.
                go.transform.position = p + terrain.transform.position;
                showObjects.Add(go);
            }
        }

        if (Input.GetKeyUp(KeyCode.F))
        {
            ClearPreviewObjectPool();
        }

        // The edit is committed on release, and only if the cursor is on terrain in that frame.
        if (renderSelectionArea && Input.GetMouseButtonUp(0))
        {
            this.curLineLength = Vector3.zero;
            ClearPreviewObjectPool();
            // Alt still aims inside the hit block but sets pipette back to true, so the selected
            // material's SetOrRemove runs there instead of the block found at each position.
            if (invert)
            {
                pipette = true;
            }

            int placeMaterial = this.material;
            int height = this.wallHeight;
            BlockBase block = this.terrain.materials.blockTypes[placeMaterial];

            IEnumerable<Vector3> interpolationPath = new Bresenham3D(this.leftMouseStart, pos);
            List<Chunk> visitedChunks = new List<Chunk>();

            // The Bresenham path is in world space and is shifted into terrain-local space. The
            // flood list is already local, so the flood branch zeroes the offset and uses a height
            // of 1 so nothing is stacked.
            Vector3 offset = -terrain.transform.position;
            //Flood fill
            if (Input.GetKey(KeyCode.F))
            {
                int maxObjCount = 200;
                Vector3 seedPos = pos - terrain.transform.position;
                placeMaterial = terrain.GetBlock(seedPos);
                List<int> validMats = new List<int> { placeMaterial };
                if (Input.GetKey(KeyCode.R))
                {
                    //Select connected materials
                    int cnt = 128;
                    int mat = 0;
                    Vector3 tsp = seedPos;
                    while (mat == 0 && cnt > 0)
                    {
                        tsp += Vector3.down;
                        mat = terrain.GetBlock(tsp);
                        cnt--;
                    }
                    seedPos = tsp + Vector3.up;
                    validMats.Clear();
                    validMats.Add(mat);
                }
                interpolationPath = GetFloodedPosList(seedPos, maxObjCount, placeMaterial, validMats);
                offset = Vector3.zero;
                height = 1;
            }

            foreach (Vector3 fp in interpolationPath)
            {
                Vector3 p = fp + offset;
                // With pipette false, each position's own block type acts on it instead of the
                // selected one.
                if (!pipette)
                {
                    placeMaterial = terrain.GetBlock(p);
                    block = terrain.materials.blockTypes[placeMaterial];
                }
                for (int i = 0; i < height; i++)
                {
                    Chunk chunk;
                    // Trigger blocks fire unless Shift is held, in which case SetOrRemove runs on
                    // them like any other block.
                    if (block.IsTrigger && !pipette && !trigger)
                    {
                        chunk = block.Trigger(terrain, p + Vector3.up * i);
                    }
                    else
                    {
                        chunk = block.SetOrRemove(terrain, p + Vector3.up * i, ray, hit, pipette);
                    }
                    if (chunk != null && (!visitedChunks.Contains(chunk)) && this.terrain.visibleChunks.Contains(chunk.mChunkIndex))
                    {
                        visitedChunks.Add(chunk);
                    }
                }
            }
            RebuildChunks(visitedChunks);
            this.AddUndoStep(visitedChunks);
            // A wall height of 0 lasts for a single release.
            if (this.wallHeight == 0) this.wallHeight = 1;
        }

        // Space picks the material under the cursor. Types with pipetteExact keep their exact
        // index, while others store their mBlockID.
        if (Input.GetKey(KeyCode.Space))
        {
            int mat = terrain.GetBlock(pos - terrain.transform.position);
            BlockBase block = terrain.materials.blockTypes[mat];
            if (block.pipetteExact)
            {
                this.material = mat;
            }
            else
            {
                this.material = block.mBlockID;
            }
        }
        if (Input.GetMouseButtonDown(2))
        {
            this.middleMouseStart = Input.mousePosition;
            this.cameraStart = this.activeTarget.position;
        }
        // Each scroll-wheel unit changes the target height by 10.
        this.camDistance += Input.GetAxis("Mouse ScrollWheel") * 10.0f;

        //Calculate forward/right/up
        Vector3 forward = this.activeTarget.transform.forward;
        // Forward and right are flattened onto the horizontal plane, so W/S and panning move the
        // target horizontally and height changes only through camDistance.
        forward.y = 0;
        forward.Normalize();
        Vector3 right = this.activeTarget.transform.right;
        right.y = 0;
        right.Normalize();
        Vector3 up = this.activeTarget.transform.up;
        up.x = 0;
        up.z = 0;
        up.Normalize();

        Vector3 dir = Vector3.zero;
        if (Input.GetMouseButton(2))
        {
            // The pan scales with height. Example: dragging 100 pixels right at camDistance 32
            // gives dir.x = 100 * -0.002 * 32 = -6.4, so the target moves 6.4 units left and the
            // terrain follows the cursor.
            dir = (Input.mousePosition - this.middleMouseStart) * -0.002f * camDistance;
            this.middleMouseStart = Input.mousePosition;
        }
        if (Input.GetMouseButtonDown(1))
        {
            this.rightMouseStart = Input.mousePosition;
        }
        if (Input.GetMouseButton(1))
        {
            // Right-drag turns 0.5 degrees per pixel; pitch is held within ±88 so the view cannot
            // flip over the vertical.
            roty += (Input.mousePosition.x - this.rightMouseStart.x) * 0.5f;
            rotx -= (Input.mousePosition.y - this.rightMouseStart.y) * 0.5f;
            rotx = Mathf.Clamp(rotx, -88, 88);
            this.rightMouseStart = Input.mousePosition;
        }
        if (Input.GetKey(KeyCode.A)) { dir.x -= Time.deltaTime * keyspeed; }
        if (Input.GetKey(KeyCode.D)) { dir.x += Time.deltaTime * keyspeed; }
        if (Input.GetKey(KeyCode.W)) { dir.y += Time.deltaTime * keyspeed; }
        if (Input.GetKey(KeyCode.S)) { dir.y -= Time.deltaTime * keyspeed; }
        if (Input.GetKey(KeyCode.Q)) { this.camDistance += Time.deltaTime * keyspeed; }
        if (Input.GetKey(KeyCode.E)) { this.camDistance -= Time.deltaTime * keyspeed; }

        if (this.hasControl)
        {
            this.activeTarget.localRotation = Quaternion.Euler(rotx, roty, 0);
            this.activeTarget.position = this.activeTarget.position +
                right * dir.x + forward * dir.y;
            // Eases height towards camDistance with a factor of deltaTime * 10; at 60 frames per
            // second that is about 0.17, closing roughly a sixth of the gap each frame.
            this.activeTarget.position = Vector3.Lerp(
                this.activeTarget.position,
                new Vector3(this.activeTarget.position.x, camDistance, this.activeTarget.position.z),
                Time.deltaTime * 10.0f);
        }
        if (Input.GetKeyDown(KeyCode.F5))
        {
            QuickSave();
        }

        if (Input.GetKeyDown(KeyCode.F12))
        {
            QuickLoad();
        }

        if (Input.GetKeyDown(KeyCode.F7))
        {
            Undo();
        }
        // Plus and minus step the height within 0..64; the digit keys set it directly.
        if (Input.GetKeyDown(KeyCode.KeypadPlus)) { this.wallHeight = Mathf.Clamp(wallHeight + 1, 0, 64); }
        if (Input.GetKeyDown(KeyCode.KeypadMinus)) { this.wallHeight = Mathf.Clamp(wallHeight - 1, 0, 64); }
        if (Input.GetKeyDown(KeyCode.Keypad0)) { this.wallHeight = 0; }
        if (Input.GetKeyDown(KeyCode.Keypad1)) { this.wallHeight = 1; }
        if (Input.GetKeyDown(KeyCode.Keypad2)) { this.wallHeight = 2; }
        if (Input.GetKeyDown(KeyCode.Keypad3)) { this.wallHeight = 3; }
        if (Input.GetKeyDown(KeyCode.Keypad4)) { this.wallHeight = 4; }
        if (Input.GetKeyDown(KeyCode.Keypad5)) { this.wallHeight = 5; }
        if (Input.GetKeyDown(KeyCode.Keypad6)) { this.wallHeight = 6; }
        if (Input.GetKeyDown(KeyCode.Keypad7)) { this.wallHeight = 7; }
        // Copying the flag back keeps both values equal until M or a grid click requests a change
        // for the next frame.
        this.showMaterialScreen = this.showMaterialScreenNextUpdate;
        this.showMaterialScreenNextUpdate = this.showMaterialScreen;
    }

    /// <summary>
    /// Saves each modified chunk and queues it at the front for rebuilding, then queues each
    /// distinct visible neighbour so faces along the chunk borders update too. A null neighbour is
    /// logged at most once per call.
    /// </summary>
    private void RebuildChunks(List<Chunk> visitedChunks)
    {
        bool shownNull = true;
        List<Chunk> visitedChunksSide = new List<Chunk>();
        foreach (Chunk v in visitedChunks)
        {
            v.Save();
            terrain.RebuildChunkQueuedFront(v);
            foreach (Chunk side in v.chunkNeighbours)
            {
                if (side == null)
                {
                    if (shownNull)
                    {
                        Debug.LogError("neighbor == null");
                        shownNull = false;
                    }
                }
                else if (!visitedChunksSide.Contains(side) && side != v && this.terrain.visibleChunks.Contains(side.mChunkIndex))
                {
                    visitedChunksSide.Add(side);
                }
            }
        }
        foreach (Chunk v in visitedChunksSide)
        {
            terrain.RebuildChunkQueuedFront(v);
        }
    }

    /// <summary>
    /// Spreads breadth-first across the four horizontal neighbours through cells whose material
    /// equals seedMatchMaterial. The root seed itself is not checked. For each dequeued cell, it
    /// walks downward, adding cells whose material is in validMaterials and passing through cells
    /// of the seed material. maxCount limits dequeued cells, so the output can hold several cells
    /// per column.
    /// </summary>
    private List<Vector3> GetFloodedPosList(Vector3 rootSeed, int maxCount, int seedMatchMaterial, List<int> validMaterials)
    {
        List<Vector3> output = new List<Vector3>();

        //Flood Fill
        Queue<Vector3> ffPosList = new Queue<Vector3>();
        HashSet<Vector3> visitPosSet = new HashSet<Vector3>();
        ffPosList.Enqueue(rootSeed);
        visitPosSet.Add(rootSeed);
        Vector3[] arr = new Vector3[] {
                                                    Vector3.back,
                                                    Vector3.forward,
                                                    Vector3.left,
                                                    Vector3.right,
                                                };
        while (ffPosList.Count > 0 && maxCount > 0)
        {
            Vector3 p = ffPosList.Dequeue();
            foreach (Vector3 pp in arr)
            {
                Vector3 newPos = p + pp;
                // A cell is marked visited before it is read, so each cell is tested once even if
                // GetBlock throws.
                if (visitPosSet.Contains(newPos))
                    continue;
                visitPosSet.Add(newPos);
                try
                {
                    int mat = terrain.GetBlock(newPos);
                    if (mat == seedMatchMaterial)
                    {
                        ffPosList.Enqueue(newPos);
                    }
                }
                catch (Exception) { }
            }
            //Collect matching materials downwards
            int tmpmat = seedMatchMaterial;
            Vector3 tpos = p;
            while (validMaterials.Contains(tmpmat) || tmpmat == seedMatchMaterial)
            {
                if (validMaterials.Contains(tmpmat))
                {
                    output.Add(tpos);
                }
                tpos += Vector3.down;
                // The walk stops before reaching y below 1.
                if (tpos.y < 1.0f)
                    break;
                tmpmat = terrain.GetBlock(tpos);
            }
            maxCount--;
        }

        return output;
    }

    /// <summary>
    /// Reuses a pooled cube when one is available, otherwise clones the prefab under this object.
    /// The caller must add it to showObjects so that ClearPreviewObjectPool can return it.
    /// </summary>
    private GameObject GetPreviewObject()
    {
        GameObject obj;
        if (this.showObjectsPool.Count > 0)
        {
            obj = this.showObjectsPool.Dequeue();
            obj.SetActive(true);
        }
        else
        {
            obj = (GameObject)Instantiate(this.selectionCubePrefab, Vector3.zero, Quaternion.identity);
            obj.transform.parent = this.transform;
        }
        return obj;
    }

    /// <summary>
    /// Deactivates every shown preview cube and returns it to the pool.
    /// </summary>
    private void ClearPreviewObjectPool()
    {
        foreach (GameObject d in this.showObjects)
        {
            d.SetActive(false);
            this.showObjectsPool.Enqueue(d);
        }
        this.showObjects.Clear();
    }

    void OnApplicationQuit()
    {
        if (this.autoSaveOnExit)
        {
            QuickSave();
        }
    }

    private void AddUndoStep(List<Chunk> modifiedChunks)
    {

    }

    private void Undo()
    {

    }

    /// <summary>
    /// The default path saves every loaded chunk and copies the world data stream while holding
    /// mIOLock. It writes that copy into a zip named with a timestamp and the level name in the
    /// QUICKSAVE folder, then overwrites the level file with the same bytes.
    /// </summary>
    private void QuickSave()
    {
        String file;
        if (quickSaveCallBack != null)
        {
            file = quickSaveCallBack();
        }
        else
        {
            foreach (Chunk c in terrain.mChunkHashMap.Values)
            {
                c.Save();
            }
            string prefix = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            if (!ApplicationStorage.ExistsDirectory("QUICKSAVE"))
            {
                ApplicationStorage.CreateDirectory("QUICKSAVE");
            }
            MemoryStream backup = new MemoryStream();
            lock (terrain.mIOLock)
            {
                // The stream is copied from the start, under the lock that other users of the
                // stream also take.
                terrain.worldDataStream.Position = 0;
                NWPlatformSpecific.CopyStream(terrain.worldDataStream, backup);
            }

            string saveFile = "QUICKSAVE/QS_" + prefix + "_" + Path.GetFileNameWithoutExtension(
                        terrain.filename) + ".zip";
            using (FileStream fs = File.OpenWrite(saveFile))
            {
                using (var zip = new Ionic.Zip.ZipFile())
                {
                    // The zip entry takes terrain.filename as its name.
                    zip.AddEntry(terrain.filename, backup);
                    zip.Save(fs);
                }
            }

            FileStream stream = File.Create(terrain.filename);
            // Rewinds the backup so the whole world copy is written into the level file.
            backup.Position = 0;
            NWPlatformSpecific.CopyStream(backup, stream);
            stream.Close();

            file = saveFile;
        }

        if (file == null)
            return;
        Debug.Log("Saved");
        displaytime = 5.0f;
        message = "Quicksave saved to : " + file;
    }

    /// <summary>
    /// Reads the level file into memory before clearing anything, so a failed read leaves the world
    /// loaded. Then it clears the chunks, reinitialises the terrain, loads it from the stream and
    /// flushes the working queues in that order.
    /// </summary>
    private void QuickLoad()
    {
        if (loadProjectCallBack != null)
        {
            loadProjectCallBack(terrain.filename);
            return;
        }
        FileStream stream = null;
        MemoryStream compressedFileStream = new MemoryStream();
        try
        {
            stream = File.OpenRead(terrain.filename);
            NWPlatformSpecific.CopyStream(stream, compressedFileStream);
            stream.Close();
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            stream = null;
            // When the read fails, the world is left as it is.
            return;
        }
        compressedFileStream.Position = 0;
        terrain.ClearChunks();
        terrain.Init();
        terrain.InitFromDataStream(compressedFileStream);
        terrain.FlushWorkingQueues();
        Debug.Log("Loaded");
        displaytime = 3.0f;
        message = "QuickLoad " + terrain.filename;
    }

    /// <summary>
    /// Draws the status line when no screen is open, the config screen when toggled by C, and the
    /// material grid when toggled by M.
    /// </summary>
    void OnGUI()
    {
        if (!this.showConfigScreen && !this.showMaterialScreen)
        {
            // Shows the camera target's chunk coordinates, not block coordinates.
            Vector3 pos = Chunk.GetChunkPos(this.activeTarget.position);
            GUI.Label(new Rect(0, 0, Screen.width - 110, 30), "(" + (int)pos.x + "/" + (int)pos.z + ") F5 - Quicksave, F12 - QuickLoad, M - Materials, C - AmbientLight, F - FloodFill (R-SmartSelection), +/- inc/dec Wall height");
            displaytime -= Time.deltaTime;
            if (displaytime > 0.0f)
            {
                GUI.Label(new Rect(0, 30, Screen.width, 30), message);
            }
            GUI.Label(new Rect(0, 45, 400, 30), "Line (" + (int)curLineLength.x + "/" + (int)curLineLength.y + "/" + (int)curLineLength.z + ")");

            GUI.Label(new Rect(Screen.width - 110, 0, 100, 100), this.terrain.materials.blockTypes[material].iconTexture);
        }
        int thumb_width = 60;
        int x = 10;
        int y = 50;

        // Example: a 1920-pixel-wide screen gives 1920 / 60 = 32 columns in the material grid.
        int mats_per_line = Screen.width / thumb_width;
        if (this.showConfigScreen)
        {
            var colorPicker = GetComponent<ColorPicker>();
            if (colorPicker != null)
            {
                colorPicker._DrawGUI();
                // The level and file controls start below the colour picker's current height.
                y += (int)colorPicker.sizeCurr;
            }
            Rect labelTextbox = new Rect(x, y, 500, 30);
            GUI.Label(labelTextbox, "Level :");

            Rect filenameTextbox = new Rect(x, y + 30, 500, 30);
            // Typing edits terrain.filename immediately, and QuickSave and QuickLoad use that
            // name.
            String newName = GUI.TextField(filenameTextbox, terrain.filename);
            if (newName != terrain.filename)
            {
                terrain.filename = newName;
            }
            var fileCount = files.Length;
            int width = Screen.width / 2;
            // Each file button takes 30 pixels of scroll content height.
            this.scrollPosition = GUI.BeginScrollView(new Rect(10, y + 60, width - 10, Screen.height - 160), scrollPosition, new Rect(0, 0, width - 30, fileCount * 30));

            for (int i = 0; i < fileCount; i++)
            {
                if (GUI.Button(new Rect(0, i * 30, width - 130, 30), files[i]))
                {
                    // Picking a file keeps only its name, without its directory.
                    terrain.filename = Path.GetFileName(files[i]);
                }
            }
            GUI.EndScrollView();

            // The .png list is read from disk on every OnGUI call while the screen is open.
            String[] textureFiles = ApplicationStorage.GetDirectoryFiles("./", "*.png");
            fileCount = textureFiles.Length;
            this.scrollPosition2 = GUI.BeginScrollView(new Rect(width + 10, y + 60, width - 20, Screen.height - 160), this.scrollPosition2, new Rect(0, 0, width - 50, fileCount * 30));
            for (int i = 0; i < fileCount; i++)
            {
                if (GUI.Button(new Rect(0, i * 30, width - 130, 30), textureFiles[i]))
                {
                    if (TextureLoaded != null)
                    {
                        EventArgs<string> erg = new EventArgs<string>(textureFiles[i]);
                        TextureLoaded(this, erg);
                    }
                }
            }
            GUI.EndScrollView();
        }
        if (this.showMaterialScreen)
        {
            int m = 0;
            // The grid fills at most 20 rows. Null entries, entries with ID 0xff and
            // non-selectable types are skipped, the last array entry is never shown, and drawing
            // stops once the entries run out.
            for (int i = 0; i < 20; i++)
            {
                for (int j = 0; j < mats_per_line; j++)
                {
                    while (m < (terrain.materials.blockTypes.Length - 1) &&
                        (terrain.materials.blockTypes[m] == null || (terrain.materials.blockTypes[m] != null &&
                        (terrain.materials.blockTypes[m].mBlockID == 0xff || !terrain.materials.blockTypes[m].selectableMaterial))))
                    {
                        m++;
                    }
                    if (m >= (terrain.materials.blockTypes.Length - 1))
                    {
                        return;
                    }
                    Rect rect = new Rect(j * thumb_width + x, i * thumb_width + y, thumb_width, thumb_width);
                    if (terrain.materials.blockTypes[m].iconTexture != null)
                    {
                        GUI.backgroundColor = Color.black;
                        if (material == m)
                            GUI.backgroundColor = Color.white;
                        // A click selects the material and closes the grid on the next Update; the
                        // selected entry is drawn with a white background.
                        if (GUI.Button(rect, this.terrain.materials.blockTypes[m].iconTexture))
                        {
                            this.material = m;
                            this.showMaterialScreenNextUpdate = false;
                        }
                    }
                    m++;
                }
            }
        }
    }
}
