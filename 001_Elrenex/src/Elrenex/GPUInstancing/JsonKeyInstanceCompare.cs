/*
 * Compares two assigned JSON text assets by their "instanceGroups" arrays and logs whether they
 * match. CompareJsonFiles reads and parses both texts and reports errors, while
 * CompareInstanceGroups decides equality. Two files count as the same when they have the same
 * number of groups, the same set of group keys, and the same count of entries in each key's
 * "instances" array; the instance contents are never compared.
 */
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Elrenex.GPUInstancing
{
    public class JsonKeyInstanceCompare : MonoBehaviour
    {
        [SerializeField] private TextAsset jsonFile1; // Gán file JSON đầu tiên (giả sử instancingData_0.json)
        [SerializeField] private TextAsset jsonFile2; // Gán file JSON thứ hai (instancingData_1.json từ GraphQL)

        /// <summary>
        /// Runs from the component's context menu in the Inspector; nothing else in this file calls
        /// it.
        /// </summary>
        [ContextMenu("Compare JSON Files")]
        public void CompareJsonFiles()
        {
            if (jsonFile1 == null || jsonFile2 == null)
            {
                Debug.LogError("One or both JSON files are not assigned!");
                return;
            }

            // Malformed JSON surfaces as a JsonException from Parse. Any other failure inside the
            // comparison, such as a repeated or missing group key, goes to the general catch and
            // is logged as an error rather than reported as a difference.
            try
            {
                string json1 = jsonFile1.text;
                string json2 = jsonFile2.text;

                // Parse JSON với System.Text.Json
                using (JsonDocument doc1 = JsonDocument.Parse(json1))
                using (JsonDocument doc2 = JsonDocument.Parse(json2))
                {
                    var root1 = doc1.RootElement;
                    var root2 = doc2.RootElement;

                    // So sánh instanceGroups
                    if (CompareInstanceGroups(root1, root2))
                    {
                        Debug.Log("Hai file JSON giống nhau (dựa trên key và số lượng instances).");
                    }
                    else
                    {
                        Debug.Log("Hai file JSON khác nhau (dựa trên key hoặc số lượng instances).");
                    }
                }
            }
            catch (JsonException ex)
            {
                Debug.LogError($"Lỗi khi phân tích JSON: {ex.Message}");
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"Lỗi: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns false before any key is read when either root lacks an "instanceGroups" array or
        /// the two group counts differ.
        /// </summary>
        private bool CompareInstanceGroups(JsonElement root1, JsonElement root2)
        {
            // Lấy instanceGroups từ cả hai JSON
            if (!root1.TryGetProperty("instanceGroups", out var instanceGroups1) ||
                !root2.TryGetProperty("instanceGroups", out var instanceGroups2) ||
                instanceGroups1.ValueKind != JsonValueKind.Array || instanceGroups2.ValueKind != JsonValueKind.Array)
            {
                return false;
            }

            var groups1 = instanceGroups1.EnumerateArray().ToList();
            var groups2 = instanceGroups2.EnumerateArray().ToList();

            // Kiểm tra số lượng instanceGroups
            if (groups1.Count != groups2.Count)
            {
                return false;
            }

            // Tạo dictionary ánh xạ key -> số lượng instances cho mỗi file
            var group1Dict = groups1.ToDictionary(
                g => g.TryGetProperty("key", out JsonElement key) ? key.GetString() : null,
                g => g.TryGetProperty("instances", out JsonElement instances) && instances.ValueKind == JsonValueKind.Array
                    ? instances.EnumerateArray().Count()
                    : 0
            );

            // Built the same way as the first map: each group's "key" string maps to the length of
            // its "instances" array, or to 0 when that is missing or not an array. A key repeated
            // within one file, or a group without a key, makes ToDictionary throw instead of
            // returning false.
            var group2Dict = groups2.ToDictionary(
                g => g.TryGetProperty("key", out JsonElement key) ? key.GetString() : null,
                g => g.TryGetProperty("instances", out JsonElement instances) && instances.ValueKind == JsonValueKind.Array
                    ? instances.EnumerateArray().Count()
                    : 0
            );

            // So sánh tập hợp key
            if (!group1Dict.Keys.OrderBy(k => k).SequenceEqual(group2Dict.Keys.OrderBy(k => k)))
            {
                // The group counts already match and each map's keys are unique, so equal sorted
                // sequences mean both files use exactly the same keys.
                return false;
            }

            // So sánh số lượng instances cho từng key
            foreach (var key in group1Dict.Keys)
            {
                // For example, key "Rock" with 3 instances in the first file and 2 in the second
                // returns false here, even though the key sets match.
                if (key == null || !group2Dict.ContainsKey(key) || group1Dict[key] != group2Dict[key])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
