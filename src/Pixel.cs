/*
 * Builds shared mask textures and settings for each pixel mode once and applies them to materials.
 * SetupMaterial calls Init lazily, then sets the mode's mask texture, tiling vector and the shared
 * distance texture, plus either the LCD or the subpixel keyword. Init loads mask textures from
 * Resources, works on instantiated copies and fades their smaller mips toward white. A separate
 * 32x32 texture encodes mip level as grey.
 */
using System;
using UnityEngine;

public class Pixel
{
    public enum PixelMode
    {
        None,
        TV_SlotMask,
        TV_ApertureGrille,
        Monitor_ShadowMask,
        LCD,
    }

    private static Pixel[] pixels;
    private static Texture distanceMip;

    private Texture2D texture;
    private Vector4 pixelTiling;
    private bool lcdMode;

    private static bool inited = false;
    private static void Init()
    {
        if (inited)
            return;
        inited = true;
        pixels = new Pixel[Enum.GetValues(typeof(PixelMode)).Length];

        {
            var pixelMode = PixelMode.None;
            pixels[(int)pixelMode] = new Pixel();
            pixels[(int)pixelMode].texture = null;
            pixels[(int)pixelMode].pixelTiling = new Vector4(1, 1, 1, 1);
            pixels[(int)pixelMode].lcdMode = true;
        }
        {
            var pixelMode = PixelMode.TV_SlotMask;
            pixels[(int)pixelMode] = new Pixel();
            pixels[(int)pixelMode].texture = FadeMipsToColor(UnityEngine.Object.Instantiate(Resources.Load<Texture2D>("Textures/Pixels/TV_SlotMask")));
            pixels[(int)pixelMode].pixelTiling = new Vector4(800, 600, 0.5f, 0.5f);
            // Aperture grille shares the slot mask's Pixel instance, so both modes get the same
            // texture and tiling.
            pixels[(int)PixelMode.TV_ApertureGrille] = pixels[(int)pixelMode];
        }
        {
            var pixelMode = PixelMode.Monitor_ShadowMask;
            pixels[(int)pixelMode] = new Pixel();
            pixels[(int)pixelMode].texture = FadeMipsToColor(UnityEngine.Object.Instantiate(Resources.Load<Texture2D>("Textures/Pixels/Monitor_ShadowMask")));
            pixels[(int)pixelMode].pixelTiling = new Vector4(1024, 768, 1, 2);
        }
        {
            var pixelMode = PixelMode.LCD;
            pixels[(int)pixelMode] = new Pixel();
            pixels[(int)pixelMode].texture = FadeMipsToColor(UnityEngine.Object.Instantiate(Resources.Load<Texture2D>("Textures/Pixels/LCD")), skip: 2, cut: 0);
            pixels[(int)pixelMode].pixelTiling = new Vector4(640, 480, 1, 1);
            pixels[(int)pixelMode].lcdMode = true;
        }

        distanceMip = CreateDistanceMip();
    }

    public static void SetupMaterial(Material material, PixelMode pixelMode)
    {
        Init();
        Pixel pixel = pixels[(int)pixelMode];
        material.SetTexture("_PixelTex", pixel.texture);
        material.SetVector("_PixelTiling", pixel.pixelTiling);
        material.SetTexture("_DistanceMipTex", distanceMip);
        // Exactly one of LCD_MODE and SUBPIXEL_MODE is on. None and LCD use LCD_MODE.
        material.SetKeywordEnabled("LCD_MODE", pixel.lcdMode);
        material.SetKeywordEnabled("SUBPIXEL_MODE", !pixel.lcdMode);
    }

    private static Texture2D FadeMipsToColor(Texture2D texture, Color? color = null, int skip = 1, int cut = 1)
    {
        Color fadeColor = color ?? Color.white;
        for (int i = skip; i < texture.mipmapCount; i++)
        {
            // The fade rises linearly from 0 at mip skip to 1 at mip count-cut-1, and Color.Lerp
            // clamps it beyond that. For example, with 10 mips, skip 1 and cut 1, mip 1 gets 0,
            // mip 5 gets 4/7, and mips 8 and 9 are full white.
            float mipValue = (i - skip) / (texture.mipmapCount - skip - cut - 1f);
            Color[] pixels = texture.GetPixels(i);
            for (int j = 0; j < pixels.Length; j++)
            {
                pixels[j] = Color.Lerp(pixels[j], fadeColor, mipValue);
            }
            texture.SetPixels(pixels, i);
        }
        // Apply(false, true) uploads without regenerating mips, which keeps the faded levels. It
        // also makes the texture unreadable, so its pixels can't be edited from script afterwards.
        texture.Apply(false, true);
        return texture;
    }

    private static Texture2D CreateDistanceMip()
    {
        int size = 32;
        int sizeSqr = size * size;
        // Each mip is a flat grey equal to its level divided by the last level, so sampling it
        // reveals which mip the GPU chose. A 32x32 texture has 6 mips, so level 2 is 0.4.
        Texture2D distanceMip = new Texture2D(size, size, TextureFormat.RGB24, true);
        distanceMip.filterMode = FilterMode.Trilinear;
        distanceMip.anisoLevel = 0;
        distanceMip.mipMapBias = 8;

        for (int i = 0; i < distanceMip.mipmapCount; i++)
        {
            float mipValue = i / (distanceMip.mipmapCount - 1f);
            Color[] pixels = new Color[sizeSqr];
            for (int j = 0; j < sizeSqr; j++)
            {
                pixels[j] = Color.Lerp(Color.black, Color.white, mipValue);
            }
            distanceMip.SetPixels(pixels, i);
        }
        distanceMip.Apply(false, true);
        return distanceMip;
    }

    public override string ToString()
    {
        return texture?.ToString();
    }
}
