/*
 * Loads the upgrade sprite sheets embedded in the assembly and gives the matching frames to a
 * MineAppearance on each mine. Load fills Art with one frame array per site and rank and keeps
 * every texture in Textures. Apply looks up a mine's rank there and adds or updates its
 * MineAppearance, recording new ones in Active. Unload restores and destroys those components,
 * then the sprites, then the textures, while Forget drops a component destroyed by other means
 * from Active.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using HarmonyLib;
using SuperFantasyKingdom;
using SuperFantasyKingdom.Buildings;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MineshaftUpgrades
{
    internal static class MineArt
    {
        /// <summary>
        /// Frame arrays keyed by site and rank; rank 1 has no entry because it keeps the game's own
        /// art.
        /// </summary>
        static readonly Dictionary<(Site Site, int Level), Sprite[]> Art =
            new Dictionary<(Site Site, int Level), Sprite[]>();
        static readonly List<Texture2D> Textures = new List<Texture2D>();
        static readonly HashSet<MineAppearance> Active = new HashSet<MineAppearance>();

        internal static void Load()
        {
            Assembly assembly = typeof(MineArt).Assembly;
            Site[] sites = { Site.Stone, Site.Gold, Site.Ooze };

            foreach (Site site in sites)
            {
                // Ranks start at 2; for Gold at rank 3 the resource is
                // MineshaftUpgrades.Art.Gold3.png, since the enum value joins the string as its
                // name.
                for (int level = 2; level <= Tier.MaxLevel; level++)
                {
                    // Ooze sheets hold two 32-pixel cells and stone and gold sheets eight, so a
                    // sheet must be 64 or 256 pixels wide and 32 high.
                    int cels = site == Site.Ooze ? 2 : 8;

                    using (Stream stream = assembly.GetManifestResourceStream(
                                "MineshaftUpgrades.Art." + site + level + ".png"))
                    using (MemoryStream bytes = new MemoryStream())
                    {
                        if (stream == null)
                        {
                            throw new InvalidDataException(
                                "Missing sprite atlas for " + site + " level " + level + ".");
                        }

                        stream.CopyTo(bytes);
                        Texture2D texture =
                            new Texture2D(cels * 32, 32, TextureFormat.RGBA32, false);
                        texture.filterMode = FilterMode.Point;
                        texture.wrapMode = TextureWrapMode.Clamp;
                        // The texture is tracked before it is checked, so Unload still frees it
                        // when a later check throws.
                        Textures.Add(texture);

                        // LoadImage gives the texture the PNG's own size, which is why the size is
                        // checked again afterwards; the final true drops the CPU-side copy.
                        if (!ImageConversion.LoadImage(texture, bytes.ToArray(), true))
                        {
                            throw new InvalidDataException(
                                "Invalid sprite atlas for " + site + " level " + level + ".");
                        }

                        if (texture.width != cels * 32 || texture.height != 32)
                        {
                            throw new InvalidDataException(
                                "Invalid sprite atlas for " + site + " level " + level + ".");
                        }

                        Sprite[] sprites = new Sprite[cels];
                        Art.Add((site, level), sprites);

                        for (int cel = 0; cel < sprites.Length; cel++)
                        {
                            // Cells are cut left to right; at 16 pixels per unit a 32-pixel cell
                            // is two world units across, pivoted at its centre.
                            sprites[cel] = Sprite.Create(texture, new Rect(cel * 32, 0, 32, 32),
                                new Vector2(0.5f, 0.5f), 16.0f);
                            sprites[cel].name =
                                "MineshaftUpgrades." + site + "." + level + "." + cel;
                        }
                    }
                }
            }
        }

        internal static void Apply(BuildingVein mine, Site site, int level)
        {
            MineAppearance appearance = mine.GetComponent<MineAppearance>();

            // Rank 1 restores an existing overlay but never adds a component.
            if (level == 1)
            {
                if (appearance != null)
                {
                    appearance.Restore();
                }

                return;
            }

            if (!Art.TryGetValue((site, level), out Sprite[] sprites) ||
                mine.GetSpriteRenderer() == null)
            {
                return;
            }

            if (appearance == null)
            {
                appearance = mine.gameObject.AddComponent<MineAppearance>();
                Active.Add(appearance);
            }

            // Ooze pools pass their child renderer named Square and no worker, so their two frames
            // run on time alone; stone and gold mines pass their animator and no wheel.
            SpriteRenderer wheel = site == Site.Ooze
                ? mine.transform.Find("Square")?.GetComponent<SpriteRenderer>()
                : null;
            BuildingAnimator worker = site == Site.Ooze
                ? null
                : mine.GetBuildingAnimator();

            appearance.SetTier(mine.GetSpriteRenderer(), sprites, worker, wheel);
        }

        internal static void Forget(MineAppearance appearance)
        {
            Active.Remove(appearance);
        }

        internal static void Unload()
        {
            // Iterates over a copy because destroying a component leads its OnDestroy to call
            // Forget, which edits Active.
            List<MineAppearance> active = new List<MineAppearance>(Active);

            foreach (MineAppearance appearance in active)
            {
                if (appearance != null)
                {
                    appearance.Restore();
                    Object.Destroy(appearance);
                }
            }

            Active.Clear();

            foreach (Sprite[] sprites in Art.Values)
            {
                foreach (Sprite sprite in sprites)
                {
                    if (sprite != null)
                    {
                        Object.Destroy(sprite);
                    }
                }
            }

            Art.Clear();

            foreach (Texture2D texture in Textures)
            {
                Object.Destroy(texture);
            }

            Textures.Clear();
        }
    }
}
