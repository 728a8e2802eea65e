using System;
using TemplatesDatabase;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

using NWCommon;
using NWCommon.DiagnosticsUtilities;
using NWCommon.BlockTerrainTypes;
using NWCommon.Forms;

using vec3 = UnityEngine.Vector3;
using quat = UnityEngine.Quaternion;

public class Project {
    public string mCurrentFileVersion = "Undefined";
    public Guid mCurrentGUID = Guid.Empty;
    public string mWorldName = "Undefined";
    public int mCreatorAccountID;
    public int mPerlinSeed;
    public int mMaxWorldChunkCountPerDimension;
    public vec3 mPlayerPos = vec3.zero;
    public quat mPlayerRot = quat.identity;
    public float mElapsedTime = 0;
    public float mSkyTime = 0;
    public bool mFlyMode = false;
    public BlockTerrain.TerrainGenerationType ChunkGenerationType;
    public int[] mMaterials = new int[12];

    public Project() {
    }

    virtual protected void Init() {

    }

    public bool Create(string projectname) {
        Init();
        Stream projectMetaStream = null;
        try {
            projectMetaStream = ApplicationStorage.GetFile(ApplicationStorage.WorldDataPath + projectname + ".dcdi", FileMode.Create, FileAccess.Write);
            XElement rootElement = new XElement("Root");

            var writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;

            using (var writer = XmlWriter.Create(projectMetaStream, writerSettings))
                 rootElement.WriteTo(writer);
        } catch (Exception e) {
#if !UNITY_WSA
        UnityEngine.Debug.LogException(e);
#endif
        return false;
        } finally {
            ApplicationStorage.Close(projectMetaStream);
            mWorldName = projectname;
        }
        return true;
    }
    public bool Load(string projectname) {
        Stream projectMetaStream = null;
        bool result = false;
        try {
            projectMetaStream = ApplicationStorage.GetFile(ApplicationStorage.WorldDataPath + projectname + ".dcdi", FileMode.Open, FileAccess.Read);
            result = LoadFromStream(projectMetaStream);
        } catch (Exception e) {
#if !UNITY_WSA
        UnityEngine.Debug.LogException(e);
#endif
        } finally {
            ApplicationStorage.Close(projectMetaStream);
        }
        return result;
    }

    protected virtual void RecursiveConvert(XElement node) {
        
    }

    public bool LoadFromStream(Stream projectMetaStream) {
        ValuesDictionary project = new ValuesDictionary();
        try {
            projectMetaStream.Position = 0;
            using (XmlReader xmlReader = XmlReader.Create(projectMetaStream)) {
                var rootElement = XElement.Load(xmlReader);
                RecursiveConvert(rootElement);
                project.Load(rootElement);
                SyncFromDataContainer(project);
            }
        } catch (Exception e) {
            #if !UNITY_WSA
            UnityEngine.Debug.LogException(e);
            #endif
            return false;
        }
        return true;
    }

    public bool Save(string projectname) {
        bool result = false;

        Stream projectMetaStream = null;
        try {
            projectMetaStream = ApplicationStorage.GetFile(ApplicationStorage.WorldDataPath + projectname + ".dcdi", FileMode.Create, FileAccess.Write);
            result = SaveToStream(projectMetaStream);
        } catch (Exception e) {
            #if !UNITY_WSA
            UnityEngine.Debug.LogException(e);
            #endif
            return false;
        } finally {
            ApplicationStorage.Close(projectMetaStream);
        }

        return result;
    }

    public bool SaveToStream(Stream projectMetaStream) {
        try {
            projectMetaStream.Position = 0;
            ValuesDictionary metaData = SyncToDataContainer();
            XElement rootElement = new XElement("Root");
            var writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;
            using (var writer = XmlWriter.Create(projectMetaStream, writerSettings)) {
                metaData.Save(rootElement);
                rootElement.WriteTo(writer);
            }
        } catch (Exception e) {
            #if !UNITY_WSA
            UnityEngine.Debug.LogException(e);
            #endif
            return false;
        }
        return true;
    }

    virtual protected void SyncFromDataContainer(ValuesDictionary project) {


        ValuesDictionary worldSettings = project.GetValue<ValuesDictionary>("GameSettings", new ValuesDictionary());
      
        mCurrentFileVersion = project.GetValue<string>("Version");
        mCurrentGUID = project.GetValue<Guid>("Guid");
      
        mPerlinSeed = worldSettings.GetValue<int>("PerlinSeed");
        mMaxWorldChunkCountPerDimension = worldSettings.GetValue<int>("MaxWorldChunkCountPerDimension");
        mWorldName = worldSettings.GetValue<string>("WorldName", "UnnamedWorld");
        mPlayerPos = worldSettings.GetValue<vec3>("PlayerPos");

        mPlayerRot = worldSettings.GetValue<quat>("PlayerRot");
        mSkyTime = worldSettings.GetValue<float>("SkyTime", 0.0f);
        mElapsedTime = worldSettings.GetValue<float>("ElapsedWorldTime", 0.0f);

        ValuesDictionary materialsDB = project.GetValue<ValuesDictionary>("Materials");

        mMaterials[0]  = materialsDB.GetValue<int>("Material_0" , 47);
        mMaterials[1]  = materialsDB.GetValue<int>("Material_1" , 5);
        mMaterials[2]  = materialsDB.GetValue<int>("Material_2" , 20);
        mMaterials[3]  = materialsDB.GetValue<int>("Material_3" , 4);
        mMaterials[4]  = materialsDB.GetValue<int>("Material_4" , 556);
        mMaterials[5]  = materialsDB.GetValue<int>("Material_5" , 46);
        mMaterials[6]  = materialsDB.GetValue<int>("Material_6" , 50);
        mMaterials[7]  = materialsDB.GetValue<int>("Material_7" , 275);
        mMaterials[8]  = materialsDB.GetValue<int>("Material_8" , 48);
        mMaterials[9]  = materialsDB.GetValue<int>("Material_9" , 1);
        mMaterials[10] = materialsDB.GetValue<int>("Material_10", 7);
        mMaterials[11] = materialsDB.GetValue<int>("Material_11", 89);
        mCreatorAccountID = worldSettings.GetValue<int>("CreatorAccountID", -1);

        ChunkGenerationType = worldSettings.GetValue<BlockTerrain.TerrainGenerationType>("ChunkGenerationType", BlockTerrain.TerrainGenerationType.TG_Extended);
        mFlyMode = worldSettings.GetValue<bool>("FlyMode", false);

    }

    virtual protected ValuesDictionary SyncToDataContainer() {
        ValuesDictionary root = new ValuesDictionary();
        ValuesDictionary worldSettings = new ValuesDictionary();

        root.SetValue<string>("Version", mCurrentFileVersion);
        root.SetValue<Guid>("Guid", mCurrentGUID);
        root.SetValue<ValuesDictionary>("GameSettings", worldSettings);
      

        worldSettings.SetValue<int>("PerlinSeed", mPerlinSeed);
        worldSettings.SetValue<int>("MaxWorldChunkCountPerDimension", mMaxWorldChunkCountPerDimension);
        worldSettings.SetValue<string>("WorldName", mWorldName);
        worldSettings.SetValue<vec3>("PlayerPos", mPlayerPos);

        worldSettings.SetValue<quat>("PlayerRot", mPlayerRot);
        worldSettings.SetValue<float>("SkyTime", mSkyTime);
        worldSettings.SetValue<float>("ElapsedWorldTime", mElapsedTime);


        ValuesDictionary materialsDB = new ValuesDictionary();
        root.SetValue<ValuesDictionary>("Materials", materialsDB);

            materialsDB.SetValue<int>("Material_0" , mMaterials[0]);
            materialsDB.SetValue<int>("Material_1" , mMaterials[1]);
            materialsDB.SetValue<int>("Material_2" , mMaterials[2]);
            materialsDB.SetValue<int>("Material_3" , mMaterials[3]);
            materialsDB.SetValue<int>("Material_4" , mMaterials[4]);
            materialsDB.SetValue<int>("Material_5" , mMaterials[5]);
            materialsDB.SetValue<int>("Material_6" , mMaterials[6]);
            materialsDB.SetValue<int>("Material_7" , mMaterials[7]);
            materialsDB.SetValue<int>("Material_8" , mMaterials[8]);
            materialsDB.SetValue<int>("Material_9" , mMaterials[9]);
            materialsDB.SetValue<int>("Material_10", mMaterials[10]);
            materialsDB.SetValue<int>("Material_11", mMaterials[11]);

        worldSettings.SetValue<int>("CreatorAccountID", mCreatorAccountID);
        worldSettings.SetValue<BlockTerrain.TerrainGenerationType>("ChunkGenerationType", ChunkGenerationType);
        worldSettings.SetValue<bool>("FlyMode", mFlyMode);

        return root;

    }
}
