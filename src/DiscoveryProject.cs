using BlockEngine;
using TemplatesDatabase;

/// <summary>
/// The game's project: Project's values plus the flat-land materials, the environment mode, the
/// texture set and the chunk metadata (animals) of the entity manager, all kept in the .dcdi.
/// </summary>
public class DiscoveryProject : Project
{
	public EntityManager entityManager;
	public int[] generatorMaterials;
	public EntityManager.EnvironmentBehaviorMode EnvironmentMode = EntityManager.EnvironmentBehaviorMode.EM_Static;
	public string textureSet = "materials_hd.png";

	// Metadata is written back only from a manager this project loaded it into, so a new world
	// never takes over the chunks of a world loaded before into the same manager.
	bool mMetaDataLoaded;

	public DiscoveryProject()
	{
		// A new world starts with the slot materials that Project reads for a missing entry.
		mMaterials = new int[] { 47, 5, 20, 4, 556, 46, 50, 275, 48, 1, 7, 89 };
		InitDefaultGeneratorMaterials();
	}

	/// <summary>FlatLand's three layers: blocks 2, 3 and 4.</summary>
	public void InitDefaultGeneratorMaterials()
	{
		generatorMaterials = new int[] { 2, 3, 4 };
	}

	protected override void SyncFromDataContainer(ValuesDictionary project)
	{
		base.SyncFromDataContainer(project);
		ValuesDictionary worldSettings = project.GetValue<ValuesDictionary>("GameSettings", new ValuesDictionary());
		ValuesDictionary materials = worldSettings.GetValue<ValuesDictionary>("GeneratorMaterials", new ValuesDictionary());
		InitDefaultGeneratorMaterials();
		for (int i = 0; i < generatorMaterials.Length; i++)
			generatorMaterials[i] = materials.GetValue<int>("Material_" + i, generatorMaterials[i]);
		EnvironmentMode = worldSettings.GetValue<EntityManager.EnvironmentBehaviorMode>("EnvironmentMode", EntityManager.EnvironmentBehaviorMode.EM_Static);
		textureSet = worldSettings.GetValue<string>("TextureSet", "materials_hd.png");

		mMetaDataLoaded = entityManager != null;
		if (mMetaDataLoaded)
			entityManager.Load(project.GetValue<ValuesDictionary>("ChunkMetaData", new ValuesDictionary()));
	}

	protected override ValuesDictionary SyncToDataContainer()
	{
		ValuesDictionary root = base.SyncToDataContainer();
		ValuesDictionary worldSettings = root.GetValue<ValuesDictionary>("GameSettings");
		ValuesDictionary materials = new ValuesDictionary();
		worldSettings.SetValue<ValuesDictionary>("GeneratorMaterials", materials);
		for (int i = 0; i < generatorMaterials.Length; i++)
			materials.SetValue<int>("Material_" + i, generatorMaterials[i]);
		worldSettings.SetValue<EntityManager.EnvironmentBehaviorMode>("EnvironmentMode", EnvironmentMode);
		worldSettings.SetValue<string>("TextureSet", textureSet);

		if (entityManager != null && mMetaDataLoaded)
		{
			ValuesDictionary chunkMetaData = new ValuesDictionary();
			entityManager.Save(chunkMetaData);
			root.SetValue<ValuesDictionary>("ChunkMetaData", chunkMetaData);
		}
		return root;
	}
}
