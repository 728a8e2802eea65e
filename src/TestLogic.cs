using UnityEngine;
using BlockEngine;
using NWCommon;
using System.IO;

public class TestLogic : MonoBehaviour
{
    public BlockTerrain terrain;
	// Use this for initialization
	void Start ()
    {
        // The terrain is set up from an empty stream. Init runs first.
        MemoryStream ms = new MemoryStream();

        terrain.Init();
        terrain.InitFromDataStream(ms);
    }
	
	// Update is called once per frame
	void Update () 
    {
	
	}
}
