/*
 * Turns the GameObject's Terrain into a grid of mesh patches when the category is enabled, and
 * removes those patches when it is disabled. InitializeTerrain replaces patchMaterial with a
 * material built from the "Custom/TerrainMeshSplatURP" shader, then GenerateClipmapMeshes reads
 * the whole heightmap once. It splits the heightmap into square patches of patchSize samples that
 * share their edge rows. Each patch becomes a child object with its own mesh and its own copy of
 * the material, which carries the terrain's first four layer textures and first control map. The
 * Terrain component stays enabled, but its heightmap is no longer drawn.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments.EnvironmentCategories {
  [RequireComponent(typeof(Terrain))]
  public class TerrainClipmapConverter : EnvironmentCategory {

    /// <summary>
    /// Counts samples per patch side, so each patch spans patchSize - 1 cells; it must be at least
    /// 2 because patchSize - 1 is used as a divisor.
    /// </summary>
    public int patchSize = 64; // Kích thước mỗi patch
    public float verticalScale = 1f; // Tỷ lệ độ cao
    public Material patchMaterial; // Material shader cho mesh
    private Terrain terrain;
    private TerrainData terrainData;

    /// <summary>
    ///   Thiết lập môi trường cụ thể.
    /// </summary>
    public override async Task Setup(TypeEnvironment type, object data = null) {
      await base.Setup(type, data);

      await Task.CompletedTask;
    }

    protected override async Task EnableCategoryAsync() {
      await base.EnableCategoryAsync();

      // Khởi tạo terrain và sinh mesh
      InitializeTerrain();
      await Task.CompletedTask;
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so removing children inside this foreach does
    /// not disturb the iteration; only children named with the "Patch_" prefix are removed.
    /// </summary>
    protected override async Task DisableCategoryAsync() {
      // Dọn dẹp mesh khi tắt
      foreach (Transform child in transform)
        if (child.name.StartsWith("Patch_"))
          Destroy(child.gameObject);

      await base.DisableCategoryAsync();
      await Task.CompletedTask;
    }

    private void InitializeTerrain() {
      terrain = GetComponent<Terrain>();
      if (terrain == null) return;

      terrainData = terrain.terrainData;
      // Whatever material was assigned in the Inspector is overwritten here before any patch is
      // built.
      patchMaterial = new Material(Shader.Find("Custom/TerrainMeshSplatURP"));

      GenerateClipmapMeshes();
    }

    private void GenerateClipmapMeshes() {
      var heightMapWidth = terrainData.heightmapResolution;
      var heightMapHeight = terrainData.heightmapResolution;
      var heights = terrainData.GetHeights(0, 0, heightMapWidth, heightMapHeight);

      // Integer division drops leftover samples: with resolution 513 and patchSize 64, 512 / 63 =
      // 8, so 8 x 8 patches cover 504 cells per side.
      var patchesX = (heightMapWidth - 1) / (patchSize - 1);
      var patchesY = (heightMapHeight - 1) / (patchSize - 1);

      for (var y = 0; y < patchesY; y++)
      for (var x = 0; x < patchesX; x++) {
        // Offsets each patch by its cell span in world units: with x = 2, patchSize 64 and
        // heightmapScale.x = 2, the patch sits at 2 * 63 * 2 = 252.
        var position = new Vector3(
          x * (patchSize - 1) * terrainData.heightmapScale.x,
          0,
          y * (patchSize - 1) * terrainData.heightmapScale.z
        );

        // The "Patch_" prefix is what DisableCategoryAsync matches when it cleans up.
        var patch = new GameObject($"Patch_{x}_{y}");
        patch.transform.parent = transform;
        patch.transform.localPosition = position;

        var mesh = GenerateMesh(heights, x, y);
        var meshFilter = patch.AddComponent<MeshFilter>();
        var meshRenderer = patch.AddComponent<MeshRenderer>();
        meshFilter.mesh = mesh;

        // Each patch gets its own material instance, so changing one patch's material does not
        // affect the others.
        var patchMaterialInstance = new Material(patchMaterial);
        AssignSplatTextures(patchMaterialInstance);
        meshRenderer.material = patchMaterialInstance;
      }

      terrain.enabled = true;
      terrain.drawHeightmap = false;
    }

    private Mesh GenerateMesh(float[,] heights, int patchX, int patchY) {
      var mesh = new Mesh();
      // With patchSize 64 this is 4096 vertices and 63 * 63 * 6 = 23814 triangle indices.
      var vertexCount = patchSize * patchSize;
      var vertices = new Vector3[vertexCount];
      var uvs = new Vector2[vertexCount];
      var triangles = new int[(patchSize - 1) * (patchSize - 1) * 6];

      // Generate vertices and UVs
      for (var z = 0; z < patchSize; z++)
      for (var x = 0; x < patchSize; x++) {
        var i = x + z * patchSize;

        // Tính vị trí chính xác trong heightmap
        var globalX = patchX * (patchSize - 1) + x;
        // Patches overlap by one sample: patch 1 starts at index 63, the last column of patch 0,
        // so neighbouring edges have the same heights.
        var globalY = patchY * (patchSize - 1) + z;

        // GetHeights returns normalized 0 to 1 values indexed [y, x]; multiplying by size.y gives
        // world height before verticalScale.
        var height = heights[globalY, globalX] * terrainData.size.y * verticalScale;
        vertices[i] = new Vector3(
          x * terrainData.heightmapScale.x,
          height,
          z * terrainData.heightmapScale.z
        );

        // UVs span the whole terrain rather than the patch, so the control map lines up across
        // patches; sample 63 of 513 maps to 63 / 512.
        uvs[i] = new Vector2(
          (float)globalX / (terrainData.heightmapResolution - 1),
          (float)globalY / (terrainData.heightmapResolution - 1)
        );
      }

      // Generate triangles
      var triangleIndex = 0;
      for (var z = 0; z < patchSize - 1; z++)
      for (var x = 0; x < patchSize - 1; x++) {
        var i = x + z * patchSize;

        triangles[triangleIndex++] = i;
        // The two triangles of each quad are wound clockwise when seen from above, which Unity
        // treats as the front face.
        triangles[triangleIndex++] = i + patchSize;
        triangles[triangleIndex++] = i + 1;

        triangles[triangleIndex++] = i + 1;
        triangles[triangleIndex++] = i + patchSize;
        triangles[triangleIndex++] = i + patchSize + 1;
      }

      mesh.vertices = vertices;
      mesh.uv = uvs;
      mesh.triangles = triangles;
      mesh.RecalculateNormals();

      return mesh;
    }

    /// <summary>
    /// Returns without setting any texture when the terrain has fewer than four layers; layers
    /// beyond the fourth are ignored, matching the four RGBA channels of the first alphamap
    /// texture.
    /// </summary>
    private void AssignSplatTextures(Material material) {
      // Lấy danh sách layer từ terrain
      var layers = terrainData.terrainLayers;

      // Đảm bảo map đúng số lượng layer
      if (layers.Length < 4)
        return;

      // Gán textures các splat layers
      material.SetTexture("_Splat0", layers[0].diffuseTexture);
      material.SetTexture("_Splat1", layers[1].diffuseTexture);
      material.SetTexture("_Splat2", layers[2].diffuseTexture);
      material.SetTexture("_Splat3", layers[3].diffuseTexture);

      // Control Map
      material.SetTexture("_Control", terrainData.alphamapTextures[0]);
    }
  }
}
