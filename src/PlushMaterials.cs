/*
 * Gives each renderer HDRP Lit copies of its materials, carrying over the main texture and colour
 * and setting smoothness to 0.15. A source material shared by several renderers is converted once,
 * and that copy is reused. If the HDRP Lit shader is missing or unsupported, nothing changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PlushPals;

internal static class PlushMaterials
{
    internal static void Apply(MeshRenderer[] renderers)
    {
        var litShader = Shader.Find("HDRP/Lit");
        if (litShader == null || !litShader.isSupported) return;
        var converted = new Dictionary<Material, Material>();
        foreach (var renderer in renderers)
        {
            // Replacements go into this array, which is assigned back to the renderer at the end.
            var materials = renderer.sharedMaterials;
            for (var i = 0; i < materials.Length; i++)
            {
                var source = materials[i];
                // Empty slots and materials already using Lit are kept unchanged.
                if (source == null || source.shader == litShader) continue;
                if (!converted.TryGetValue(source, out var replacement))
                {
                    replacement = new Material(litShader) { name = source.name };
                    replacement.SetTexture("_BaseColorMap", source.GetTexture("_MainTex"));
                    replacement.SetColor("_BaseColor", source.GetColor("_Color"));
                    replacement.SetFloat("_Smoothness", 0.15f);
                    converted.Add(source, replacement);
                }
                materials[i] = replacement;
            }
            renderer.sharedMaterials = materials;
        }
    }
}
