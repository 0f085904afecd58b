/*
 * Converts a tk2d tile map into static batched layers and later rebuilds their colliders from
 * saved geometry. Save is run on demand: it clears this object's children, copies the tile prefab
 * instances, builds one sprite batcher per non-empty layer, and records the geometry and material
 * of the tile map's collider children in mMeshColliderInfos. At Awake, BuildMeshColliders turns
 * each record back into a fresh mesh on its recorded object, so the colliders come from the
 * serialized arrays and not from the tile map.
 */
using UnityEngine;

public class NoTileMap : MonoBehaviour {

	/// <summary>
	/// Serializable snapshot of one collider: the target object plus mesh arrays read from the
	/// source collider's shared mesh, so the data persists without the source.
	/// </summary>
	[System.Serializable]
	public class MeshColliderInfo {

		public GameObject mGameObject;

		public PhysicMaterial mMaterial;

		public int[] mTriangles;
		public Vector3[] mVerts;
		public Vector3[] mNormals;

		public MeshColliderInfo(GameObject inGameObject, MeshCollider inMeshCollider) {

			mGameObject = inGameObject;

            mMaterial = inMeshCollider.sharedMaterial;

			mTriangles = inMeshCollider.sharedMesh.triangles;
			mVerts = inMeshCollider.sharedMesh.vertices;
			mNormals = inMeshCollider.sharedMesh.normals;
		}
	}

	/// <summary>
	/// Written by Save and read by Awake; it is serialized so it persists with the object.
	/// </summary>
	[SerializeField] private System.Collections.Generic.List<MeshColliderInfo> mMeshColliderInfos;


	// Use this for initialization
	void Awake () {

		BuildMeshColliders();
	}

	/// <summary>
	/// For each record, reuses or adds a MeshCollider, destroys any previous shared mesh, builds a
	/// new mesh from the arrays and assigns the material.
	/// </summary>
	private void BuildMeshColliders() {
		
		for(int i = 0; i < mMeshColliderInfos.Count; ++i) {
		
			MeshCollider tMeshCollider = mMeshColliderInfos[i].mGameObject.GetComponent<MeshCollider>();

            if (tMeshCollider == null) {

                tMeshCollider = mMeshColliderInfos[i].mGameObject.AddComponent<MeshCollider>();
            }

			// Destroying the old mesh before replacing it keeps each rebuild from leaving the
			// previous mesh behind.
			if(tMeshCollider.sharedMesh != null) {
			
				DestroyImmediate(tMeshCollider.sharedMesh);
			}

            tMeshCollider.sharedMesh = new Mesh();

            // Vertices must be set before triangles, because Unity checks triangle indices against
            // the current vertex count.
            tMeshCollider.sharedMesh.vertices = mMeshColliderInfos[i].mVerts;
			tMeshCollider.sharedMesh.triangles = mMeshColliderInfos[i].mTriangles;
			tMeshCollider.sharedMesh.normals = mMeshColliderInfos[i].mNormals;

			tMeshCollider.material = mMeshColliderInfos[i].mMaterial;

			// RecalculateNormals replaces the normals assigned just above.
			tMeshCollider.sharedMesh.RecalculateBounds();
			tMeshCollider.sharedMesh.RecalculateNormals();
			tMeshCollider.sharedMesh.Optimize();

            // Disabling and re-enabling the collider makes it take up the rebuilt mesh.
            tMeshCollider.enabled = false;
			tMeshCollider.enabled = true;
		}
	}

	public void Save() {
		
		// Uses the first tk2dTileMap found in the scene. If there is none, nothing is changed.
		tk2dTileMap tTheTileMap = GameObject.FindObjectOfType(typeof(tk2dTileMap)) as tk2dTileMap;

		if(tTheTileMap == null) {

            Debug.LogWarning("NoTileMap: No TileMap found");
			return;
		}

		Transform tTransform = transform;

		tTransform.position = tTheTileMap.transform.position;
		
		//destroy my children
		
		for (int n = transform.childCount -1; n >= 0; --n) {
			
			// Children are destroyed from the last index down, because each destroy shifts the
			// indices of the children after it.
			DestroyImmediate(transform.GetChild(n).gameObject);
		}

		// Prefab copies go under a "Prefabs" child, each with its instance's world position and
		// rotation.
		GameObject tPrefabs = new GameObject("Prefabs");
		tPrefabs.transform.parent = tTransform;
		
		for(int i = 0; i < tTheTileMap.TilePrefabsList.Count; ++i) {

            tk2dTileMap.TilemapPrefabInstance prefabInstance = tTheTileMap.TilePrefabsList[i];

            GameObject tPrefabGameObject;

            tPrefabGameObject = (GameObject)Instantiate(prefabInstance.instance);
            tPrefabGameObject.transform.position = prefabInstance.instance.transform.position;
            tPrefabGameObject.transform.rotation = prefabInstance.instance.transform.rotation;
            tPrefabGameObject.transform.parent = tPrefabs.transform;

            tPrefabGameObject.name = prefabInstance.instance.name;

            // Cuts the name at its first space, so "Crate 2" becomes "Crate". A space at index 0
            // looks the same as no space, so a name with a leading space is left whole.
            int tSpaceIndex = 0;

            for (int j = 0; j < tPrefabGameObject.name.Length; ++j) {

                if (tPrefabGameObject.name[j] == ' ') {

                    tSpaceIndex = j;
                    break;
                }
            }

            if (tSpaceIndex != 0) {

                tPrefabGameObject.name = tPrefabGameObject.name.Remove(tSpaceIndex, tPrefabGameObject.name.Length - tSpaceIndex);
            }
		}

		//go through all the layers
		{
			// The records are rebuilt from scratch on each Save.
			mMeshColliderInfos = new System.Collections.Generic.List<MeshColliderInfo>();

			int tTileCount;

			GameObject tLayerGameObject;

			tk2dStaticSpriteBatcher tStaticSpriteBatcher;

			Vector3 tTilePosition;

			for(int i = 0; i < tTheTileMap.Layers.Length; ++i) {

				// Layers with mesh generation disabled are skipped entirely, including their
				// colliders.
				if(tTheTileMap.data.Layers[i].skipMeshGeneration)
					continue;

				// The first pass counts non-empty tiles (-1 marks an empty tile) to size the batch
				// array, and the second pass fills it in the same x-then-y order. For example, a
				// 2x2 layer holding three tiles gets an array of 3.
				tTileCount = 0;

				for(int j = 0; j < tTheTileMap.width; ++j) {
					
					for(int k = 0; k < tTheTileMap.height; ++k) {

                        if(tTheTileMap.GetTile(j, k, i) != -1) {

							++tTileCount;
						}
					}
				}

				// A layer with no tiles gets no object at all.
				if(tTileCount > 0) {
						
					tLayerGameObject = new GameObject(tTheTileMap.Layers[i].gameObject.name);

					tLayerGameObject.transform.position = tTheTileMap.Layers[i].gameObject.transform.position;
					tLayerGameObject.transform.parent = tTransform;

					tStaticSpriteBatcher = tLayerGameObject.AddComponent<tk2dStaticSpriteBatcher>();
					tStaticSpriteBatcher.batchedSprites = new tk2dBatchedSprite[tTileCount];

					tTileCount = 0;

					int tSpriteIndex;
                    tk2dBatchedSprite tBatchedSprite;

					for(int j = 0; j < tTheTileMap.width; ++j) {
						
						for(int k = 0; k < tTheTileMap.height; ++k) {

							tSpriteIndex = tTheTileMap.GetTile(j, k, i);

							if(tSpriteIndex != -1) {

                                tBatchedSprite = new tk2dBatchedSprite();

                                tBatchedSprite.spriteCollection = tTheTileMap.SpriteCollectionInst;
                                tBatchedSprite.spriteId = tSpriteIndex;

								tTilePosition = tTheTileMap.GetTilePosition(j, k);
                                // Each tile becomes a batched sprite placed by an unrotated,
                                // unscaled matrix at its tile position.
                                tBatchedSprite.relativeMatrix.SetTRS(tTilePosition, Quaternion.identity, Vector3.one);

                                tStaticSpriteBatcher.batchedSprites[tTileCount] = tBatchedSprite;

                                ++tTileCount;
							}
						}
					}

					bool tIsCollideable = tTheTileMap.data.Layers[i].generateCollider;

                    // The batcher's own collider generation is turned off before Build; collision
                    // instead comes from the tile map's collider children, recorded below.
                    tStaticSpriteBatcher.SetFlag(tk2dStaticSpriteBatcher.Flags.GenerateCollider, false);
                    tStaticSpriteBatcher.Build();

					//get the mesh colliders now
					
					if(tIsCollideable) {
						
						// Each child of the source layer that carries a MeshCollider gets a "Col"
						// object under the new layer at the same world position, recorded for the
						// rebuild in Awake. Save itself attaches no collider to that object.
						for(int j = 0; j < tTheTileMap.Layers[i].gameObject.transform.childCount; ++j) {

                            Transform tChildTransform = tTheTileMap.Layers[i].gameObject.transform.GetChild(j);

							if(tChildTransform.gameObject.GetComponent<MeshCollider>() != null) {

								tLayerGameObject = new GameObject("Col");

                                tLayerGameObject.transform.parent = tStaticSpriteBatcher.transform;
                                tLayerGameObject.transform.position = tChildTransform.transform.position;

								mMeshColliderInfos.Add(new MeshColliderInfo(tLayerGameObject, tChildTransform.GetComponent<MeshCollider>()));
							}
						}
					}
				}
			}
		}
	}
}
