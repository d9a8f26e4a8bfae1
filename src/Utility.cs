/*
 * Static helpers shared by the game's UI and battle code, grouped by topic. The time helpers take
 * Unix seconds plus a whole-hour offset. They shift the timestamp into local time, read calendar
 * fields, and convert back. The lookup helpers map game enums to text-table IDs, sprite names or
 * colors, and text IDs are turned into strings through TextDataManager. The skin and reward
 * helpers read the data-manager singletons, and some build on each other: GetRewardCountedName
 * combines GetRewardName and GetRewardCount, and ApplyRewardIcon instantiates a prefab and then
 * calls AdjustRewardIcon. The class keeps no state of its own; everything comes from its arguments
 * or from singletons such as StageManager, ServerProxyManager and AssetBundleManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
    /// <summary>
    /// Has no fields, so every helper's result depends only on its arguments and on the singletons
    /// it reads.
    /// </summary>
    public class Utility
    {
        //------------------------------------------------------------------------
        //
        //   Define.
        //
        //------------------------------------------------------------------------
        public static bool IsQQGamePublisher(Publisher publisher)
        {
            return publisher == Publisher.PUB_YQ_QQ || publisher == Publisher.PUB_YQ_DEBUG;
        }

        /// <summary>
        /// Case-insensitive comparison, so "Abc" and "aBC" count as the same channel. Two null
        /// strings also compare equal under string.Compare.
        /// </summary>
        public static bool IsChannel(string channel, string target)
        {
            return string.Compare(channel, target, true) == 0;
        }

        /// <summary>
        /// Never divides by a near-zero denominator. If b is about zero, it returns 1 when a is
        /// also about zero, and otherwise returns a unchanged. For example, SafeDivide(6, 3) = 2,
        /// SafeDivide(5, 0) = 5 and SafeDivide(0, 0) = 1.
        /// </summary>
        public static float SafeDivide(float a, float b)
        {
            if (Mathf.Approximately(b, 0))
            {
                if (Mathf.Approximately(a, 0))
                {
                    return 1;
                }
                return a;
            }
            return a / b;
        }

        /// <summary>
        /// Random.Range with int arguments excludes the upper bound, so every element can be picked
        /// and none is out of range. The params array needs at least one element, because an empty
        /// array still asks for index 0.
        /// </summary>
        public static T RandomPick<T>(params T[] candidates)
        {
            int index = UnityEngine.Random.Range(0, candidates.Length);
            return candidates[index];
        }


        //------------------------------------------------------------------------
        //
        //   Time.
        //
        //------------------------------------------------------------------------
        public static int GetHour(long time, int timeZone)
        {
            // The epoch DateTime has no Kind, so the arithmetic below is plain calendar math and
            // never consults the device's time zone.
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);

            // timeZone is a whole-hour offset. With time = 0 and timeZone = 8, localTime is
            // 1970-01-01 08:00, so the method returns 8.
            DateTime localTime = epoch.AddSeconds(time + timeZone * 3600);

            return localTime.Hour;
        }

        /// <summary>
        /// Returns the Unix time at which the caller's local hour began. For example, time 90061
        /// with timeZone 8 becomes local 118861 (Jan 2, 09:01:01). That truncates to 09:00
        /// (118800), and subtracting the 28800-second shift gives 90000.
        /// </summary>
        public static long GetThisHour(long time, int timeZone)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);

            DateTime localTime = epoch.AddSeconds(time + timeZone * 3600);

            // Only timeZone enters the result, not the device's own UTC offset.
            DateTime a = new DateTime(localTime.Year, localTime.Month, localTime.Day, localTime.Hour, 0, 0);

            DateTime b = new DateTime(1970, 1, 1, 0, 0, 0);

            // The truncated local hour, measured from the epoch shifted by timeZone.
            return (long)(a - b.AddSeconds(timeZone * 3600)).TotalSeconds;
        }

        /// <summary>
        /// Always exactly 3600 seconds after GetThisHour, so it depends on that method's rounding.
        /// </summary>
        public static long GetNextHour(long time, int timeZone)
        {
            long result = GetThisHour(time, timeZone);

            result += 3600;

            return result;
        }

        /// <summary>
        /// Two timestamps count as the same day when their shifted local dates share both year and
        /// day-of-year. Checking the year stops Jan 1 of two different years from matching.
        /// </summary>
        public static bool IsSameDay(long a, long b, int timeZone)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);

            DateTime localTimeA = epoch.AddSeconds(a + timeZone * 3600);

            DateTime localTimeB = epoch.AddSeconds(b + timeZone * 3600);

            return (localTimeA.Year == localTimeB.Year && localTimeA.DayOfYear == localTimeB.DayOfYear);
        }

        /// <summary>
        /// Same pattern as GetThisHour, but it rounds down to midnight of the local day. Only
        /// timeZone enters the result, not the device's own UTC offset.
        /// </summary>
        public static long GetThisDay(long time, int timeZone)
        {
            // For example, time 90061 with timeZone 8 gives local Jan 2 09:01:01. That truncates
            // to Jan 2 00:00 (86400 from the epoch), and subtracting 28800 gives 57600, which is
            // local midnight expressed as Unix time.
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);

            DateTime localTime = epoch.AddSeconds(time + timeZone * 3600);

            DateTime a = new DateTime(localTime.Year, localTime.Month, localTime.Day, 0, 0, 0);

            DateTime b = new DateTime(1970, 1, 1, 0, 0, 0);

            return (long)(a - b.AddSeconds(timeZone * 3600)).TotalSeconds;
        }

        /// <summary>
        /// Adds a flat 86400 seconds to GetThisDay. Because the offset is fixed hours, no day is
        /// longer or shorter than that here.
        /// </summary>
        public static long GetNextDay(long time, int timeZone)
        {
            long result = GetThisDay(time, timeZone);

            result += 86400;

            return result;
        }

        /// <summary>
        /// Each timestamp is mapped to a week key, and the two keys are compared. The key is local
        /// midnight of its day minus DayOfWeek days, with Sunday counted as 7, so weeks run Monday
        /// through Sunday.
        /// </summary>
        public static bool IsSameWeek(long a, long b, int timeZone)
        {
            long dawnA = a;

            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);

            DateTime localTimeA = epoch.AddSeconds(dawnA + timeZone * 3600);

            // DayOfWeek numbers Sunday as 0. Remapping Sunday to 7 makes a Sunday fall back six
            // days past Monday, so Sunday joins the week that started on the preceding Monday.
            int mondayA = localTimeA.DayOfWeek != DayOfWeek.Sunday ? (int)(localTimeA.DayOfWeek) : 7;

            // Same midnight computation as GetThisDay, written inline.
            long w = (long)(new DateTime(localTimeA.Year, localTimeA.Month, localTimeA.Day, 0, 0, 0) - new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(timeZone * 3600)).TotalSeconds;

            dawnA = w;

            // Subtracting mondayA days lands on the day before that week's Monday. For example,
            // Monday 1970-01-05 gives 1970-01-04, and Sunday 1970-01-11 (7 days back) also gives
            // 1970-01-04, so both match.
            dawnA -= 86400 * mondayA;

            long dawnB = b;

            DateTime localTimeB = epoch.AddSeconds(dawnB + timeZone * 3600);

            int mondayB = localTimeB.DayOfWeek != DayOfWeek.Sunday ? (int)(localTimeB.DayOfWeek) : 7;

            dawnB = (long)(new DateTime(localTimeB.Year, localTimeB.Month, localTimeB.Day, 0, 0, 0) - new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(timeZone * 3600)).TotalSeconds;
            // Uses the same key formula as side A, so equal keys mean both timestamps fall in the
            // same Monday-to-Sunday week.
            dawnB -= 86400 * mondayB;

            return (dawnA == dawnB);
        }

        /// <summary>
        /// Compares the year as well as the month, so January of two different years does not
        /// match.
        /// </summary>
        public static bool IsSameMonth(long a, long b, int timeZone)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);

            DateTime localTimeA = epoch.AddSeconds(a + timeZone * 3600);

            DateTime localTimeB = epoch.AddSeconds(b + timeZone * 3600);

            return (localTimeA.Year == localTimeB.Year && localTimeA.Month == localTimeB.Month);
        }

        /// <summary>
        /// Returns 0 when no world server proxy exists yet. Callers receive 0 rather than null or
        /// an exception, so a 0 here can mean "no server time available".
        /// </summary>
        public static long GetServerTime()
        {
            long result = 0;
            WorldServerProxy proxy = ServerProxyManager.Instance.GetWorldServerProxy();
            if( proxy != null )
            {
                result = proxy.GetRealTime();
            }
            return result;
        }

        //------------------------------------------------------------------------
        //
        //   Format.
        //
        //------------------------------------------------------------------------
        public static string TrimString(string text)
        {
            // Cuts the string at its first NUL character, such as one coming from a fixed-size
            // buffer. Without a NUL the string is returned whole, and a NUL at index 0 yields an
            // empty string.
            int i = text.IndexOf('\0');
            if (i >= 0 && i < text.Length)
            {
                return text.Substring(0, i);
            }
            return text;
        }

        public static bool IsStringNull(string text)
        {
            // Treats null, "" and the literal word Null in any letter case as absent.
            return string.IsNullOrEmpty(text) || string.Compare(text, "Null", true) == 0;
        }

        public static string GetHexColor(Color32 color)
        {
            // Formats as #RRGGBBAA in upper-case hex, alpha included. For example, Color32(255,
            // 128, 0, 255) becomes "#FF8000FF".
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.r, color.g, color.b, color.a);
        }

        public static string GetColoredText(Color32 color, string text)
        {
            // The text-table template receives the hex color as {0} and the text as {1}.
            // GetQulityText and GetCurrencyColoredText use the same template.
            return string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT), GetHexColor(color), text);
        }


        //------------------------------------------------------------------------
        //
        //   GameObject.
        //
        //------------------------------------------------------------------------
        public static GameObject FindGameObjectByName(string name)
        {
            GameObject result = null;
            // Unity's FindObjectsOfType returns only active objects and scans the whole scene. The
            // first case-insensitive name match in the returned array wins, and the result is null
            // when nothing matches.
            GameObject[] gameObjects = UnityEngine.GameObject.FindObjectsOfType<GameObject>();
            foreach (GameObject gameObject in gameObjects)
            {
                if (string.Compare(gameObject.name, name, true) == 0)
                {
                    result = gameObject;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Searches the parent itself and all descendants, inactive ones included. With contains =
        /// false the name must equal childName ignoring case; with contains = true a case-sensitive
        /// substring is enough. The first match wins, and the result is null when parent is null or
        /// nothing matches.
        /// </summary>
        public static GameObject FindGameObjectByName(GameObject parent, string childName, bool contains = false)
        {
            GameObject result = null;
            if ( parent != null )
            {
                Transform[] transforms = parent.GetComponentsInChildren<Transform>(true);
                foreach( Transform transform in transforms )
                {
                    if (contains)
                    {
                        if (transform.name.Contains(childName))
                        {
                            result = transform.gameObject;
                            break;
                        }
                    }
                    else if (string.Compare(transform.name, childName, true) == 0)
                    {
                        result = transform.gameObject;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Walks up to the root and prefixes each parent's name. For example, Leaf under Child
        /// under Root gives "Root/Child/Leaf".
        /// </summary>
        public static string GetGameObjectHierarchyName(Transform transform)
        {
            string hierarchyName = transform.name;
            while( transform.parent != null )
            {
                hierarchyName = transform.parent.name + "/" + hierarchyName;
                transform = transform.parent;
            }
            return hierarchyName;
        }

        /// <summary>
        /// Reverses GetGameObjectHierarchyName-style paths and Unity's instance suffixes. It keeps
        /// the text after the last '/', then drops everything from the first " (". For example,
        /// "UI/Panel/Button (Clone)" becomes "Button" and "Item (1)" becomes "Item".
        /// </summary>
        public static string GetGameObjectRawName(string name)
        {
            string rawName = name;

            int i = rawName.LastIndexOf('/');
            if (i >= 0)
            {
                rawName = rawName.Substring(i + 1);
            }

            i = rawName.IndexOf(" (");
            if (i >= 0)
            {
                rawName = rawName.Substring(0, i);
            }

            return rawName;
        }

        public static void SetGameObjectColor(GameObject gameObject, Color color)
        {
            if (gameObject != null)
            {
                // Includes inactive children. Reading renderer.materials gives each renderer its
                // own material instances, so the color change does not touch shared material
                // assets.
                Renderer[] renders = gameObject.GetComponentsInChildren<Renderer>(true);
                foreach (Renderer renderer in renders)
                {
                    foreach (Material material in renderer.materials)
                    {
                        if (material != null)
                        {
                            material.color = color;
                        }
                    }
                }
            }
        }

        public static void SetGameObjectCastShadows(GameObject gameObject, bool enabled)
        {
            if (gameObject != null)
            {
                // Applies to every renderer under the object, inactive ones included. The flag
                // picks only between On and Off, never the other shadow modes.
                Renderer[] renders = gameObject.GetComponentsInChildren<Renderer>(true);
                foreach (Renderer renderer in renders)
                {
                    if (enabled)
                    {
                        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                    }
                    else
                    {
                        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    }
                }
            }
        }

        public static void SetGameObjectReceiveShadows(GameObject gameObject, bool enabled)
        {
            if (gameObject != null)
            {
                // Like SetGameObjectCastShadows, this covers inactive children too.
                Renderer[] renders = gameObject.GetComponentsInChildren<Renderer>(true);
                foreach (Renderer renderer in renders)
                {
                    renderer.receiveShadows = enabled;
                }
            }
        }

        /// <summary>
        /// Recurses depth-first through the transform's children, inactive ones included, so the
        /// whole subtree ends up on one layer. A null object is ignored.
        /// </summary>
        public static void SetGameObjectLayer(GameObject go, int layer)
        {
            if (go != null)
            {
                go.layer = layer;
                foreach (Transform tr in go.transform)
                {
                    SetGameObjectLayer(tr.gameObject, layer);
                }
            }
        }

        public static Bounds GetGameObjectBounds(GameObject go)
        {
            // With no qualifying renderer, the result stays a default Bounds: centered at the
            // origin with zero size.
            Bounds result = new Bounds();
            bool started = false;
            Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer renderer in renderers)
            {
                // Renderers that have a HighlighterBlocker or an OccludedBlocker on themselves or
                // an ancestor are left out of the bounds.
                if (renderer.GetComponentInParent<HighlightingSystem.HighlighterBlocker>() == null &&
                    renderer.GetComponentInParent<OccludedSystem.OccludedBlocker>() == null)
                {
                    // The first qualifying renderer seeds the box. Starting from the empty default
                    // Bounds would pull the world origin into the result.
                    if (!started)
                    {
                        result = renderer.bounds;
                        started = true;
                    }
                    else
                    {
                        result.Encapsulate(renderer.bounds);
                    }
                }
            }
            return result;
        }

        //------------------------------------------------------------------------
        //
        //   Effect.
        //
        //------------------------------------------------------------------------
        public static void SetParticleEnabled(GameObject gameObject, bool enabled, bool immediately)
        {
            // Handles both ParticleSystem and the legacy ParticleEmitter/ParticleRenderer
            // components. immediately matters only when disabling: it also removes particles
            // already alive instead of letting them fade out.
            if (gameObject != null)
            {
                ParticleSystem[] particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>(true);
                foreach (ParticleSystem particleSystem in particleSystems)
                {
                    if (enabled)
                    {
                        particleSystem.Play();
                    }
                    else
                    {
                        particleSystem.Stop();
                        if (immediately)
                        {
                            particleSystem.Clear();
                        }
                    }
                }

                ParticleEmitter[] particleEmitters = gameObject.GetComponentsInChildren<ParticleEmitter>(true);
                foreach (ParticleEmitter particleEmitter in particleEmitters)
                {
                    // Legacy emitters are cleared before being disabled, so disabling with
                    // immediately set leaves no visible particles behind.
                    if (!enabled)
                    {
                        if (immediately)
                        {
                            particleEmitter.ClearParticles();
                        }
                    }

                    particleEmitter.enabled = enabled;
                }

                ParticleRenderer[] particleRenders = gameObject.GetComponentsInChildren<ParticleRenderer>(true);
                foreach (ParticleRenderer particleRenderer in particleRenders)
                {
                    particleRenderer.enabled = enabled;
                }
            }
        }

        /// <summary>
        /// Turns off both casting and receiving shadows, for each ParticleSystem's renderer and for
        /// legacy ParticleRenderers, inactive ones included.
        /// </summary>
        public static void DisableParticleShadows(GameObject gameObject)
        {
            if (gameObject != null)
            {
                ParticleSystem[] particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>(true);
                // A ParticleSystem without a Renderer component is skipped.
                if (particleSystems != null)
                {
                    foreach (ParticleSystem particleSystem in particleSystems)
                    {
                        Renderer renderer = particleSystem.GetComponent<Renderer>();
                        if (renderer != null)
                        {
                            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                            renderer.receiveShadows = false;
                        }
                    }
                }

                ParticleRenderer[] particleRenders = gameObject.GetComponentsInChildren<ParticleRenderer>(true);
                foreach (ParticleRenderer particleRenderer in particleRenders)
                {
                    particleRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    particleRenderer.receiveShadows = false;
                }
            }
        }

        //------------------------------------------------------------------------
        //
        //   Animation.
        //
        //------------------------------------------------------------------------
        public static void SetAnimationEnabled(GameObject gameObject, bool enabled)
        {
            if (gameObject != null)
            {
                // Without the includeInactive flag, only Animation components on active objects
                // are affected. Enabling also restarts each component's default clip through
                // Play().
                Animation[] animations = gameObject.GetComponentsInChildren<Animation>();
                foreach (Animation animation in animations)
                {
                    animation.enabled = enabled;
                    if (enabled)
                    {
                        animation.Play();
                    }
                }
            }
        }

        //------------------------------------------------------------------------
        //
        //   Material.
        //
        //------------------------------------------------------------------------
        public static Material FindMaterial(GameObject go, string name)
        {
            Material result = null;
            if (go != null)
            {
                Renderer[] renders = go.GetComponentsInChildren<Renderer>();
                foreach (Renderer renderer in renders)
                {
                    foreach (Material material in renderer.materials)
                    {
                        if (material.name.Contains(name))
                        {
                            result = material;
                            break;
                        }
                    }
                    // Stops the outer loop once the inner loop has found a match, so the first hit
                    // is the one returned.
                    if (result != null)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        //------------------------------------------------------------------------
        //
        //   UI.
        //
        //------------------------------------------------------------------------
        public static GameObject CreateUIObject(string name, GameObject parent)
        {
            // parent must not be null, because both its transform and its layer are read.
            GameObject go = new GameObject(name);

            // The RectTransform is added before parenting so the object is laid out as UI from the
            // start. Passing false to SetParent keeps its local values instead of preserving world
            // position.
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent.transform, false);

            // Copies the parent's layer down the new object's subtree so the same camera culling
            // mask renders it.
            SetGameObjectLayer(go, parent.layer);

            return go;
        }

        /// <summary>
        /// Each call adds a fresh ButtonSoundHandler, and if it finds a child named "Text" that
        /// holds a Text component, it also adds a HighlightingWidget and pointer enter/exit
        /// handlers. Calling it twice on one button duplicates these components. transform.Find
        /// looks up a direct child named Text.
        /// </summary>
        public static void AssembleStandardButton(Button button, string title)
        {
            button.gameObject.AddComponent<ButtonSoundHandler>();

            Transform textTransform = button.transform.Find("Text");
            if (textTransform != null)
            {
                Text text = textTransform.GetComponent<Text>();
                if (text != null)
                {
                    text.text = title;

                    HighlightingWidget highlighting = text.gameObject.AddComponent<HighlightingWidget>();
                    if (highlighting != null)
                    {
                        // Pointer enter turns highlighting on, and pointer exit turns it off
                        // again, so the label highlight follows the cursor.
                        button.gameObject.AddComponent<PointerEnterHandler>().handler.AddListener((a) =>
                        {
                            highlighting.SetHighlighting(true);
                        });

                        button.gameObject.AddComponent<PointerExitHandler>().handler.AddListener((a) =>
                        {
                            highlighting.SetHighlighting(false);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Lays the graphics out left to right as one row centered in the first graphic's parent.
        /// Only the x of localPosition changes; y and z are kept. The list must hold at least one
        /// element, and all of them are treated as sharing that parent's width.
        /// </summary>
        public static void CenterAlignGraphics(List<Graphic> graphics, float space)
        {
            List<float> widths = new List<float>();
            foreach (Graphic graphic in graphics)
            {
                float width = 0;

                // An Image's width is its sizeDelta.x, and a Text's width is its preferredWidth,
                // meaning its rendered text width. Any other Graphic counts as width 0 but still
                // gets spacing.
                if (graphic is Image)
                {
                    width = graphic.rectTransform.sizeDelta.x;
                }
                else if (graphic is Text)
                {
                    width = (graphic as Text).preferredWidth;
                }

                widths.Add(width);
            }

            float totalWidth = 0;
            // The gap is added only between items, so n items contribute n-1 gaps.
            for (int i = 0; i < widths.Count; ++i)
            {
                if (i != 0)
                {
                    totalWidth += space;
                }
                totalWidth += widths[i];
            }

            float parentWidth = (graphics[0].rectTransform.parent as RectTransform).sizeDelta.x;
            // For example, with parent width 300, widths 40 and 100 and space 10, the total is
            // 150. x therefore starts at 75, and the second item is placed at 75 + 40 + 10 = 125.
            float x = (parentWidth - totalWidth) * 0.5f;

            for (int i = 0; i < graphics.Count; ++i)
            {
                graphics[i].rectTransform.localPosition = new Vector3(x, graphics[i].rectTransform.localPosition.y, graphics[i].rectTransform.localPosition.z);
                x += widths[i] + space;
            }
        }

        //------------------------------------------------------------------------
        //
        //   Battle.
        //
        //------------------------------------------------------------------------
        public static uint GetBattleModeName(BattleMode mode)
        {
            // Maps each mode to a text-table ID. Modes not listed keep TextDefines.TEXT_NONE.
            uint result = TextDefines.TEXT_NONE;

            if (mode == BattleMode.BM_NONE)
            {
                result = 10188;
            }
            else if (mode == BattleMode.BM_SURVIVAL_SOLO)
            {
                result = 10189;
            }
            else if (mode == BattleMode.BM_SURVIVAL_DUO)
            {
                result = 10190;
            }
            else if (mode == BattleMode.BM_SURVIVAL_SQUAD)
            {
                result = 10316;
            }
            else if (mode == BattleMode.BM_TUTORIAL)
            {
                result = 15084;
            }
            else if (mode == BattleMode.BM_DEATHMATCH)
            {
                result = 10293;
            }
            else if (mode == BattleMode.BM_ZOMBIE)
            {
                result = 10299;
            }

            return result;
        }

        /// <summary>
        /// Same fallback as GetBattleModeName: unlisted modes return TextDefines.TEXT_NONE.
        /// </summary>
        public static uint GetBattleModeDescription(BattleMode mode)
        {
            uint result = TextDefines.TEXT_NONE;

            if (mode == BattleMode.BM_NONE)
            {
                result = 10191;
            }
            else if (mode == BattleMode.BM_SURVIVAL_SOLO)
            {
                result = 10192;
            }
            else if (mode == BattleMode.BM_SURVIVAL_DUO)
            {
                result = 10193;
            }
            else if (mode == BattleMode.BM_SURVIVAL_SQUAD)
            {
                result = 10317;
            }
            else if (mode == BattleMode.BM_TUTORIAL)
            {
                result = 15085;
            }
            else if (mode == BattleMode.BM_DEATHMATCH)
            {
                result = 10294;
            }
            else if (mode == BattleMode.BM_ZOMBIE)
            {
                result = 10300;
            }

            return result;
        }

        /// <summary>
        /// Every mode except BM_SURVIVAL_DUO counts as available.
        /// </summary>
        public static bool IsAvailableBattleMode(BattleMode mode)
        {
            return mode != BattleMode.BM_SURVIVAL_DUO;
        }

        /// <summary>
        /// Only these four modes allow a party. GetBattleModePartySize uses this check first.
        /// </summary>
        public static bool IsPartyableBattleMode(BattleMode mode)
        {
            return (mode == BattleMode.BM_SURVIVAL_DUO ||
                    mode == BattleMode.BM_SURVIVAL_SQUAD ||
                    mode == BattleMode.BM_DEATHMATCH ||
                    mode == BattleMode.BM_ZOMBIE);
        }

        /// <summary>
        /// Returns 0 for any mode that IsPartyableBattleMode rejects. Among the party modes, only
        /// BM_SURVIVAL_SQUAD allows 4; the others allow 2.
        /// </summary>
        public static ushort GetBattleModePartySize(BattleMode mode)
        {
            ushort result = 0;

            if (IsPartyableBattleMode(mode))
            {
                if (mode == BattleMode.BM_SURVIVAL_DUO)
                {
                    result = 2;
                }
                else if (mode == BattleMode.BM_SURVIVAL_SQUAD)
                {
                    result = 4;
                }
                else if (mode == BattleMode.BM_DEATHMATCH)
                {
                    result = 2;
                }
                else if (mode == BattleMode.BM_ZOMBIE)
                {
                    result = 2;
                }
            }

            return result;
        }

        public static string GetBattleZombieTimesDaily()
        {
            // The text template gets today's count as {0} and the daily limit constant as {1}.
            string result = string.Format(TextDataManager.Instance.GetData(10310), LocalPlayer.Instance.GetBattleZombieTimesDaily(),
                Defines.BATTLE_ZOMBIE_TIMES_LIMIT_DAILY);
            return result;
        }

        /// <summary>
        /// Colors a unit relative to the local unit of its own battle. Friendly teammates get the
        /// team color, other friendly units get the friendly color, and everyone else gets the
        /// hostile color.
        /// </summary>
        public static Color GetFactionColor(Unit unit)
        {
            Color result = Defines.ColorHostile;

            Unit local = unit.GetBattle().GetLocalUnit();
            if( unit.IsFriendly( local ) )
            {
                if( unit.IsTeammate( local ) )
                {
                    result = Defines.ColorTeam;
                }
                else
                {
                    result = Defines.ColorFriendly;
                }
            }

            return result;
        }

        /// <summary>
        /// Creatures have no teammate distinction, so the result is only friendly or hostile.
        /// </summary>
        public static Color GetFactionColor(Creature creature)
        {
            Color result = Defines.ColorHostile;

            Unit local = creature.GetBattle().GetLocalUnit();
            if (creature.IsFriendly(local))
            {
                result = Defines.ColorFriendly;
            }

            return result;
        }

        /// <summary>
        /// Positions are 1-based: 1 takes the first of the eight colors, and 9 wraps back to the
        /// first. position 0 would give index -1, so callers need position of at least 1.
        /// </summary>
        public static Color GetTeamMemberColor(ushort position)
        {
            Color[] colors = new Color[]
            {
                new Color32(33, 202, 45, 255),
			    new Color32(47, 188, 247, 255),
			    new Color32(234, 109, 41, 255),
			    new Color32(231, 82, 187, 255),
			    new Color32(184, 204, 3, 255),
			    new Color32(120, 107, 252, 255),
			    new Color32(229, 195, 77, 255),
			    new Color32(109, 173, 191, 255),
            };

            return colors[(position-1) % colors.Length];
        }

        /// <summary>
        /// Four item types can be held in hand; IsEquippableWeapon narrows this to melee and guns.
        /// </summary>
        public static bool IsArmable(ItemType type)
        {
            return type == ItemType.IT_MELEE ||
                type == ItemType.IT_GUN ||
                type == ItemType.IT_THROWABLE ||
                type == ItemType.IT_CONSUMABLE;
        }

        public static bool IsEquippableWeapon(ItemType type)
        {
            return type == ItemType.IT_MELEE || type == ItemType.IT_GUN;
        }

        /// <summary>
        /// Melee fits only slot WS_4. A gun with subtype 0 fits only WS_3, and a gun with any other
        /// subtype fits WS_1 or WS_2. Every other item type fits no weapon slot.
        /// </summary>
        public static bool IsSuitable(ItemType type, ushort subType, WeaponSlot slot)
        {
            if (type == ItemType.IT_MELEE)
            {
                if (slot == WeaponSlot.WS_4)
                {
                    return true;
                }
            }
            else if (type == ItemType.IT_GUN)
            {
                if (subType == 0)
                {
                    if (slot == WeaponSlot.WS_3)
                    {
                        return true;
                    }
                }
                else if (slot == WeaponSlot.WS_1 || slot == WeaponSlot.WS_2)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only IT_EQUIPMENT can fit, and subtypes 0 to 7 each map to exactly one EquipmentSlot.
        /// Any other subtype, or a non-equipment type, returns false.
        /// </summary>
        public static bool IsSuitable(ItemType type, ushort subType, EquipmentSlot slot)
        {
            if (type == ItemType.IT_EQUIPMENT)
            {
                if (subType == 0)
                {
                    if (slot == EquipmentSlot.ES_WEAPON)
                    {
                        return true;
                    }
                }
                else if (subType == 1)
                {
                    if (slot == EquipmentSlot.ES_HELMET)
                    {
                        return true;
                    }
                }
                else if (subType == 2)
                {
                    if (slot == EquipmentSlot.ES_VEST)
                    {
                        return true;
                    }
                }
                else if (subType == 3)
                {
                    if (slot == EquipmentSlot.ES_APPEARANCE)
                    {
                        return true;
                    }
                }
                else if (subType == 4)
                {
                    if (slot == EquipmentSlot.ES_COAT)
                    {
                        return true;
                    }
                }
                else if (subType == 5)
                {
                    if (slot == EquipmentSlot.ES_PANTS)
                    {
                        return true;
                    }
                }
                else if (subType == 6)
                {
                    if (slot == EquipmentSlot.ES_SHOE)
                    {
                        return true;
                    }
                }
                else if (subType == 7)
                {
                    if (slot == EquipmentSlot.ES_GLOVE)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// All three checks must pass. The slot index must be inside the gun's attachment list, the
        /// attachment's subtype must equal the subtype that slot accepts, and the gun's kind must
        /// appear in the attachment's compatible-kinds list. An empty compatible list therefore
        /// never fits.
        /// </summary>
        public static bool IsSuitable(AttachmentData attachment, GunData gun, ushort slot)
        {
            if (slot >= gun.mAttachments.Length)
            {
                return false;
            }

            if (attachment.mSubType != gun.mAttachments[slot])
            {
                return false;
            }

            bool compatible = false;
            for (ushort j = 0; j < attachment.mCompatibles.Length; ++j)
            {
                if (attachment.mCompatibles[j] == gun.mKind)
                {
                    compatible = true;
                    break;
                }
            }
            if (!compatible)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True when the attachment fits at least one slot of the gun. A gun with no attachment
        /// slots gives false.
        /// </summary>
        public static bool IsSuitable(AttachmentData attachment, GunData gun)
        {
            bool isSuitable = false;

            for (ushort i = 0; i < gun.mAttachments.Length; ++i)
            {
                if (IsSuitable(attachment, gun, i))
                {
                    isSuitable = true;
                    break;
                }
            }

            return isSuitable;
        }

        /// <summary>
        /// Adds the bonus only while the stat is still about zero, so the first bonus applied wins.
        /// For example, a stat of 0 receiving 5 becomes 5, and a later bonus of 3 leaves it at 5.
        /// </summary>
        public static void StatAddExclusively(ref float stat, float bonus)
        {
            if (Mathf.Approximately(stat, 0))
            {
                stat += bonus;
            }
        }

        /// <summary>
        /// Maps each item stat to a text-table ID. The IDs are not in enum order, and unlisted
        /// stats keep TextDefines.TEXT_NONE.
        /// </summary>
        public static uint GetStatName(ItemStat stat)
        {
            uint result = TextDefines.TEXT_NONE;

            if (stat == ItemStat.IS_HEALTH)
            {
                result = 9001;
            }
            else if (stat == ItemStat.IS_MAGAZINE_SIZE)
            {
                result = 9002;
            }
            else if (stat == ItemStat.IS_RELOAD_TIME)
            {
                result = 9003;
            }
            else if (stat == ItemStat.IS_SHOT_SIZE)
            {
                result = 9004;
            }
            else if (stat == ItemStat.IS_FIRE_RECOVERY_TIME)
            {
                result = 9005;
            }
            else if (stat == ItemStat.IS_DRIFT_MIN)
            {
                result = 9006;
            }
            else if (stat == ItemStat.IS_DRIFT_MAX)
            {
                result = 9007;
            }
            else if (stat == ItemStat.IS_DRIFT_RECOVERY_SPEED)
            {
                result = 9017;
            }
            else if (stat == ItemStat.IS_FIRE_DRIFT)
            {
                result = 9008;
            }
            else if (stat == ItemStat.IS_SNIPE_DRIFT_MIN)
            {
                result = 9019;
            }
            else if (stat == ItemStat.IS_EFFECTIVE_RANGE)
            {
                result = 9018;
            }
            else if (stat == ItemStat.IS_RANGE)
            {
                result = 9009;
            }
            else if (stat == ItemStat.IS_BULLET_SPEED)
            {
                result = 9010;
            }
            else if (stat == ItemStat.IS_DAMAGE)
            {
                result = 9011;
            }
            else if (stat == ItemStat.IS_CRITICAL_CHANCE)
            {
                result = 9012;
            }
            else if (stat == ItemStat.IS_ARMOR_PENETRATION)
            {
                result = 9013;
            }
            else if (stat == ItemStat.IS_CAPACITY)
            {
                result = 9014;
            }
            else if (stat == ItemStat.IS_DURABILITY)
            {
                result = 9015;
            }
            else if (stat == ItemStat.IS_DAMAGE_REDUCTION)
            {
                result = 9016;
            }

            return result;
        }

        /// <summary>
        /// Only the team and all channels have names; any other channel gives
        /// TextDefines.TEXT_NONE.
        /// </summary>
        public static uint GetBattleChatChannelName(BattleChatChannel channel)
        {
            uint result = TextDefines.TEXT_NONE;

            if (channel == BattleChatChannel.BCC_TEAM)
            {
                result = 10195;
            }
            else if (channel == BattleChatChannel.BCC_ALL)
            {
                result = 10196;
            }

            return result;
        }


        //------------------------------------------------------------------------
        //
        //   Property.
        //
        //------------------------------------------------------------------------
        public static uint GetCurrencyName(CurrencyType currency)
        {
            uint result = TextDefines.TEXT_NONE;

            if (currency == CurrencyType.CRT_NONE)
            {
                result = 10093;
            }
            else if (currency == CurrencyType.CRT_GOLD)
            {
                result = 10094;
            }
            else if (currency == CurrencyType.CRT_REFORGE_MATERIAL_0)
            {
                result = 15035;
            }
            else if (currency == CurrencyType.CRT_REFORGE_MATERIAL_1)
            {
                result = 15036;
            }
            else if (currency == CurrencyType.CRT_REFORGE_MATERIAL_2)
            {
                result = 15037;
            }
            else if (currency == CurrencyType.CRT_REFORGE_MATERIAL_3)
            {
                result = 15038;
            }
            else if (currency == CurrencyType.CRT_NORMAL_5)
            {
                result = 15104;
            }
            else if (currency == CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_0)
            {
                result = 15191;
            }
            else if (currency == CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_1)
            {
                result = 15192;
            }
            else if (currency == CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_2)
            {
                result = 15193;
            }
            else if (currency == CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_0)
            {
                result = 15194;
            }
            else if (currency == CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_1)
            {
                result = 15195;
            }
            else if (currency == CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_2)
            {
                result = 15196;
            }
            else if (currency == CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_3)
            {
                result = 15197;
            }
            else if (currency == CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_4)
            {
                result = 15198;
            }

            return result;
        }

        /// <summary>
        /// The four reforge materials reuse the same IDs that GetCurrencyName returns. The other
        /// currencies have IDs of their own.
        /// </summary>
        public static uint GetCurrencyDescription(CurrencyType currency)
        {
            uint result = TextDefines.TEXT_NONE;

            if (currency == CurrencyType.CRT_NONE)
            {
                result = 10239;
            }
            else if (currency == CurrencyType.CRT_GOLD)
            {
                result = 10240;
            }
            else if (currency == CurrencyType.CRT_REFORGE_MATERIAL_0)
            {
                result = 15035;
            }
            else if (currency == CurrencyType.CRT_REFORGE_MATERIAL_1)
            {
                result = 15036;
            }
            else if (currency == CurrencyType.CRT_REFORGE_MATERIAL_2)
            {
                result = 15037;
            }
            else if (currency == CurrencyType.CRT_REFORGE_MATERIAL_3)
            {
                result = 15038;
            }
            else if (currency == CurrencyType.CRT_NORMAL_5)
            {
                result = 15105;
            }
            else if (currency == CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_0)
            {
                result = 15308;
            }
            else if (currency == CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_1)
            {
                result = 15309;
            }
            else if (currency == CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_2)
            {
                result = 15310;
            }
            else if (currency == CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_0)
            {
                result = 15311;
            }
            else if (currency == CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_1)
            {
                result = 15312;
            }
            else if (currency == CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_2)
            {
                result = 15313;
            }
            else if (currency == CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_3)
            {
                result = 15314;
            }
            else if (currency == CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_4)
            {
                result = 15315;
            }

            return result;
        }

        /// <summary>
        /// Sprite names looked up in the GUI asset bundle by ApplyRewardIcon. An unlisted currency
        /// gives an empty string.
        /// </summary>
        public static string GetCurrencyIcon(CurrencyType currency)
        {
            string result = string.Empty;

            if (currency == CurrencyType.CRT_NONE)
            {
                result = "CS_UI_Common_Icon_Money_0";
            }
            else if (currency == CurrencyType.CRT_GOLD)
            {
                result = "CS_UI_Common_Icon_Money_100";
            }
            else if (currency == CurrencyType.CRT_REFORGE_MATERIAL_0)
            {
                result = "CS_UI_Common_Icon_Money_1";
            }
            else if (currency == CurrencyType.CRT_REFORGE_MATERIAL_1)
            {
                result = "CS_UI_Common_Icon_Money_2";
            }
            else if (currency == CurrencyType.CRT_REFORGE_MATERIAL_2)
            {
                result = "CS_UI_Common_Icon_Money_3";
            }
            else if (currency == CurrencyType.CRT_REFORGE_MATERIAL_3)
            {
                result = "CS_UI_Common_Icon_Money_4";
            }
            else if (currency == CurrencyType.CRT_NORMAL_5)
            {
                result = "CS_UI_Common_Icon_Money_5";
            }
            else if (currency == CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_0)
            {
                result = "CS_UI_Common_Icon_Money_6";
            }
            else if (currency == CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_1)
            {
                result = "CS_UI_Common_Icon_Money_7";
            }
            else if (currency == CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_2)
            {
                result = "CS_UI_Common_Icon_Money_8";
            }
            else if (currency == CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_0)
            {
                result = "CS_UI_Common_Icon_Money_9";
            }
            else if (currency == CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_1)
            {
                result = "CS_UI_Common_Icon_Money_10";
            }
            else if (currency == CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_2)
            {
                result = "CS_UI_Common_Icon_Money_11";
            }
            else if (currency == CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_3)
            {
                result = "CS_UI_Common_Icon_Money_12";
            }
            else if (currency == CurrencyType.CRT_BADGE_RANK_UPGRADE_MATERIAL_4)
            {
                result = "CS_UI_Common_Icon_Money_13";
            }

            return result;
        }

        /// <summary>
        /// Unlisted qualities keep TextDefines.TEXT_NONE.
        /// </summary>
        public static uint GetQualityName(Quality quality)
        {
            uint result = TextDefines.TEXT_NONE;

            if (quality == Quality.QT_COMMON)
            {
                result = 10060;
            }
            else if (quality == Quality.QT_UNCOMMON)
            {
                result = 10061;
            }
            else if (quality == Quality.QT_RARE)
            {
                result = 10062;
            }
            else if (quality == Quality.QT_EPIC)
            {
                result = 10063;
            }
            else if (quality == Quality.QT_LEGENDARY)
            {
                result = 10064;
            }
            else if (quality == Quality.QT_ARTIFACT)
            {
                result = 10065;
            }

            return result;
        }

        /// <summary>
        /// Unlisted qualities fall back to white. GetSkinAttributeDataColor, GetRewardNameColor and
        /// the colored-text helpers all take their colors from here.
        /// </summary>
        public static Color GetQualityColor(Quality quality)
        {
            Color result = Color.white;

            if (quality == Quality.QT_COMMON)
            {
                result = new Color32(255, 255, 255, 255);
            }
            else if (quality == Quality.QT_UNCOMMON)
            {
                result = new Color32(96, 204, 82, 255);
            }
            else if (quality == Quality.QT_RARE)
            {
                result = new Color32(19, 144, 223, 255);
            }
            else if (quality == Quality.QT_EPIC)
            {
                result = new Color32(163, 53, 238, 255);
            }
            else if (quality == Quality.QT_LEGENDARY)
            {
                result = new Color32(255, 128, 0, 255);
            }
            else if (quality == Quality.QT_ARTIFACT)
            {
                result = new Color32(230, 204, 128, 255);
            }

            return result;
        }

        public static string GetQulityText(Quality quality, string text)
        {
            // Same template as GetColoredText, with the color chosen by quality.
            return string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT), GetHexColor(GetQualityColor(quality)), text);
        }

        /// <summary>
        /// Reforge materials 0 to 3 are colored like qualities QT_UNCOMMON through QT_LEGENDARY, in
        /// that order. Every other currency returns the text unchanged, without markup.
        /// </summary>
        public static string GetCurrencyColoredText(CurrencyType currency, string text)
        {
            if (currency == CurrencyType.CRT_REFORGE_MATERIAL_0)
            {
                return string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT), GetHexColor(GetQualityColor(Quality.QT_UNCOMMON)), text);
            }
            else if (currency == CurrencyType.CRT_REFORGE_MATERIAL_1)
            {
                return string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT), GetHexColor(GetQualityColor(Quality.QT_RARE)), text);
            }
            else if (currency == CurrencyType.CRT_REFORGE_MATERIAL_2)
            {
                return string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT), GetHexColor(GetQualityColor(Quality.QT_EPIC)), text);
            }
            else if (currency == CurrencyType.CRT_REFORGE_MATERIAL_3)
            {
                return string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_COLORED_TEXT), GetHexColor(GetQualityColor(Quality.QT_LEGENDARY)), text);
            }
            return text;
        }

        /// <summary>
        /// Returns an empty string when vip.mVip is false. Otherwise the level is clamped to the
        /// defined range and appended to one of four prefixes chosen by the year and super flags,
        /// with both flags together taking priority.
        /// </summary>
        public static string GetQQBlueVipIcon(QQBlueVipInfo vip)
        {
            string result = string.Empty;

            if (vip.mVip)
            {
                // Clamping means an out-of-range level still names an existing sprite. For
                // example, a level above the maximum uses the maximum level's icon.
                ushort level = (ushort)Mathf.Clamp(vip.mLevel, Defines.QQ_BLUE_VIP_LEVEL_MIN, Defines.QQ_BLUE_VIP_LEVEL_MAX);
                if (vip.mYear && vip.mSuper)
                {
                    result = "CS_UI_BlueVip_Icon_Super_Year_" + level.ToString();
                }
                else if (vip.mYear)
                {
                    result = "CS_UI_BlueVip_Icon_Year_" + level.ToString();
                }
                else if (vip.mSuper)
                {
                    result = "CS_UI_BlueVip_Icon_Super_" + level.ToString();
                }
                else
                {
                    result = "CS_UI_BlueVip_Icon_" + level.ToString();
                }
            }

            return result;
        }

        /// <summary>
        /// Same pattern as GetQQBlueVipIcon, using the yellow prefixes and their own level bounds.
        /// </summary>
        public static string GetQQYellowVipIcon(QQYellowVipInfo vip)
        {
            string result = string.Empty;

            if (vip.mVip)
            {
                ushort level = (ushort)Mathf.Clamp(vip.mLevel, Defines.QQ_YELLOW_VIP_LEVEL_MIN, Defines.QQ_YELLOW_VIP_LEVEL_MAX);
                if (vip.mYear && vip.mSuper)
                {
                    result = "CS_UI_YellowVip_Icon_Super_Year_" + level.ToString();
                }
                else if (vip.mYear)
                {
                    result = "CS_UI_YellowVip_Icon_Year_" + level.ToString();
                }
                else if (vip.mSuper)
                {
                    result = "CS_UI_YellowVip_Icon_Super_" + level.ToString();
                }
                else
                {
                    result = "CS_UI_YellowVip_Icon_" + level.ToString();
                }
            }

            return result;
        }

        /// <summary>
        /// Unlisted classes keep TextDefines.TEXT_NONE. GetCharacterClassIcon covers the same four
        /// values.
        /// </summary>
        public static uint GetCharacterClassName(CharacterClass cc)
        {
            uint result = TextDefines.TEXT_NONE;

            if (cc == CharacterClass.CRC_NONE)
            {
                result = 15304;
            }
            else if  (cc == CharacterClass.CRC_1)
            {
                result = 15305;
            }
            else if (cc == CharacterClass.CRC_2)
            {
                result = 15306;
            }
            else if (cc == CharacterClass.CRC_3)
            {
                result = 15307;
            }

            return result;
        }

        public static string GetCharacterClassIcon(CharacterClass cc)
        {
            string result = string.Empty;

            if (cc == CharacterClass.CRC_NONE)
            {
                result = "CS_UI_Character_Class_0";
            }
            else if (cc == CharacterClass.CRC_1)
            {
                result = "CS_UI_Character_Class_1";
            }
            else if (cc == CharacterClass.CRC_2)
            {
                result = "CS_UI_Character_Class_2";
            }
            else if (cc == CharacterClass.CRC_3)
            {
                result = "CS_UI_Character_Class_3";
            }

            return result;
        }

        /// <summary>
        /// Unlisted gun types give an empty sprite name.
        /// </summary>
        public static string GetGunTypeIcon(GunType type)
        {
            string result = string.Empty;
            
            if (type == GunType.GT_PISTOL)
            {
                result = "CS_UI_Icon_SkinApplicable_Pistol_DesertEagle";
            }
            else if (type == GunType.GT_SUBMACHINE_GUN)
            {
                result = "CS_UI_Icon_SkinApplicable_SubmachineGun_UZI";
            }
            else if (type == GunType.GT_RIFLE)
            {
                result = "CS_UI_Icon_SkinApplicable_Rifle_M416";
            }
            else if (type == GunType.GT_SNIPER_RIFLE)
            {
                result = "CS_UI_Icon_SkinApplicable_SniperRifle_98K";
            }
            else if (type == GunType.GT_SHOTGUN)
            {
                result = "CS_UI_Icon_SkinApplicable_Shotgun_S686";
            }
            else if (type == GunType.GT_RPG)
            {
                result = "CS_UI_Icon_SkinApplicable_Rocket_RPG";
            }
            else if (type == GunType.GT_LIGHT_MACHINE_GUN)
            {
                result = "CS_UI_Icon_SkinApplicable_MachineGun_M249";
            }

            return result;
        }

        /// <summary>
        /// Only the three listed vehicle types have icons; any other gives an empty string.
        /// </summary>
        public static string GetVehicleTypeIcon(VehicleType type)
        {
            string result = string.Empty;

            if (type == VehicleType.VT_CAR)
            {
                result = "CS_UI_Icon_SkinApplicable_Vehicle_Car";
            }
            else if (type == VehicleType.VT_TRUCK)
            {
                result = "CS_UI_Icon_SkinApplicable_Vehicle_Truck";
            }
            else if (type == VehicleType.VT_VAN)
            {
                result = "CS_UI_Icon_SkinApplicable_Vehicle_Van";
            }

            return result;
        }

        /// <summary>
        /// Only MT_MACHETE has an icon; any other melee type gives an empty string.
        /// </summary>
        public static string GetMeleeTypeIcon(MeleeType type)
        {
            string result = string.Empty;

            if (type == MeleeType.MT_MACHETE)
            {
                result = "CS_UI_Icon_SkinApplicable_Melee_Machete";
            }

            return result;
        }

        /// <summary>
        /// Appends the numeric enum value. For example, a quality stored as 3 yields
        /// "CS_UI_Chest_StoreItem_BG_3".
        /// </summary>
        public static string GetChestQualityBackground(Quality quality)
        {
            return "CS_UI_Chest_StoreItem_BG_" + ((ushort)quality).ToString();
        }

        /// <summary>
        /// The kind must exist in the matching data manager, because the returned data is
        /// dereferenced without a null check. Unlisted applicable types give an empty string.
        /// </summary>
        public static string GetSkinApplicableName(SkinApplicableType type, uint kind)
        {
            string name = string.Empty;

            if (type == SkinApplicableType.SAT_MELEE)
            {
                MeleeData data = MeleeDataManager.Instance.GetData(kind);
                name = data.mName;
            }
            else if (type == SkinApplicableType.SAT_GUN)
            {
                GunData data = GunDataManager.Instance.GetData(kind);
                name = data.mName;
            }
            else if (type == SkinApplicableType.SAT_EQUIPMENT)
            {
                EquipmentData data = EquipmentDataManager.Instance.GetData(kind);
                name = data.mName;
            }
            else if (type == SkinApplicableType.SAT_THROWABLE)
            {
                ThrowableData data = ThrowableDataManager.Instance.GetData(kind);
                name = data.mName;
            }
            else if(type == SkinApplicableType.SAT_CONSUMABLE)
            {
                ConsumableData data = ConsumableDataManager.Instance.GetData(kind);
                name = data.mName;
            }
            else if(type == SkinApplicableType.SAT_VEHICLE)
            {
                VehicleData data = VehicleDataManager.Instance.GetData(kind);
                name = data.mName;
            }

            return name;
        }

        /// <summary>
        /// Reads the same managers as GetSkinApplicableName but returns the icon field, and follows
        /// the same kind-must-exist rule.
        /// </summary>
        public static string GetSkinApplicableIcon(SkinApplicableType type, uint kind)
        {
            string name = string.Empty;

            if (type == SkinApplicableType.SAT_MELEE)
            {
                MeleeData data = MeleeDataManager.Instance.GetData(kind);
                name = data.mSkinApplicableIcon;
            }
            else if (type == SkinApplicableType.SAT_GUN)
            {
                GunData data = GunDataManager.Instance.GetData(kind);
                name = data.mSkinApplicableIcon;
            }
            else if (type == SkinApplicableType.SAT_EQUIPMENT)
            {
                EquipmentData data = EquipmentDataManager.Instance.GetData(kind);
                name = data.mSkinApplicableIcon;
            }
            else if (type == SkinApplicableType.SAT_THROWABLE)
            {
                ThrowableData data = ThrowableDataManager.Instance.GetData(kind);
                name = data.mSkinApplicableIcon;
            }
            else if (type == SkinApplicableType.SAT_CONSUMABLE)
            {
                ConsumableData data = ConsumableDataManager.Instance.GetData(kind);
                name = data.mSkinApplicableIcon;
            }
            else if (type == SkinApplicableType.SAT_VEHICLE)
            {
                VehicleData data = VehicleDataManager.Instance.GetData(kind);
                name = data.mSkinApplicableIcon;
            }

            return name;
        }

        /// <summary>
        /// Turns an applicable type plus kind into an ItemType/subtype pair. SAT_VEHICLE has no
        /// branch here, so vehicles and any unlisted type both give (IT_NONE, 0).
        /// </summary>
        public static KeyValuePair<ItemType, ushort> GetSkinApplicableType(SkinApplicableType type, uint kind)
        {
            KeyValuePair<ItemType, ushort> info = new KeyValuePair<ItemType, ushort>(ItemType.IT_NONE, 0);

            if (type == SkinApplicableType.SAT_MELEE)
            {
                MeleeData data = MeleeDataManager.Instance.GetData(kind);
                info = new KeyValuePair<ItemType, ushort>(ItemType.IT_MELEE, data.mSubType);
            }
            else if (type == SkinApplicableType.SAT_GUN)
            {
                GunData data = GunDataManager.Instance.GetData(kind);
                info = new KeyValuePair<ItemType, ushort>(ItemType.IT_GUN, data.mSubType);
            }
            else if (type == SkinApplicableType.SAT_EQUIPMENT)
            {
                EquipmentData data = EquipmentDataManager.Instance.GetData(kind);
                info = new KeyValuePair<ItemType, ushort>(ItemType.IT_EQUIPMENT, data.mSubType);
            }
            else if (type == SkinApplicableType.SAT_THROWABLE)
            {
                ThrowableData data = ThrowableDataManager.Instance.GetData(kind);
                info = new KeyValuePair<ItemType, ushort>(ItemType.IT_THROWABLE, data.mSubType);
            }
            else if (type == SkinApplicableType.SAT_CONSUMABLE)
            {
                ConsumableData data = ConsumableDataManager.Instance.GetData(kind);
                info = new KeyValuePair<ItemType, ushort>(ItemType.IT_CONSUMABLE, data.mSubType);
            }

            return info;
        }

        /// <summary>
        /// Checks whether skin is a default skin for some body type other than the one given. The
        /// loop finds the first body type whose default skin has this kind and compares it, by
        /// reference, with body's own default. For example, with defaults A for body 0 and B for
        /// body 1, skin B with body 0 gives true. A skin that is nobody's default gives false.
        /// </summary>
        public static bool IsUnmatchedDefaultSkin(SkinApplicableType type, uint kind, BodyType body, uint skin)
        {
            SkinData defaultSkinData = GetDefaultSkin(type, kind, body);
            for (ushort j = 0; j < (ushort)BodyType.BT_COUNT; ++j)
            {
                SkinData testData = GetDefaultSkin(type, kind, (BodyType)j);
                if (testData != null && testData.mKind == skin)
                {
                    // Returns on the first body type whose default matches. Since GetDefaultSkin
                    // ignores body for non-equipment types, those types always give false here.
                    return testData != defaultSkinData;
                }
            }

            return false;
        }

        /// <summary>
        /// Only equipment has one default skin per body type, indexed by the body value; every
        /// other type has a single default and ignores body. The result is null for an unlisted
        /// type or an unknown skin kind.
        /// </summary>
        public static SkinData GetDefaultSkin(SkinApplicableType type, uint kind, BodyType body)
        {
            SkinData skinData = null;

            if (type == SkinApplicableType.SAT_MELEE)
            {
                MeleeData data = MeleeDataManager.Instance.GetData(kind);
                skinData = SkinDataManager.Instance.GetData(data.mDefaultSkin);
            }
            else if (type == SkinApplicableType.SAT_GUN)
            {
                GunData data = GunDataManager.Instance.GetData(kind);
                skinData = SkinDataManager.Instance.GetData(data.mDefaultSkin);
            }
            else if (type == SkinApplicableType.SAT_EQUIPMENT)
            {
                EquipmentData data = EquipmentDataManager.Instance.GetData(kind);
                skinData = SkinDataManager.Instance.GetData(data.mDefaultSkin[(ushort)body]);
            }
            else if (type == SkinApplicableType.SAT_THROWABLE)
            {
                ThrowableData data = ThrowableDataManager.Instance.GetData(kind);
                skinData = SkinDataManager.Instance.GetData(data.mDefaultSkin);
            }
            else if (type == SkinApplicableType.SAT_CONSUMABLE)
            {
                ConsumableData data = ConsumableDataManager.Instance.GetData(kind);
                skinData = SkinDataManager.Instance.GetData(data.mDefaultSkin);
            }
            else if (type == SkinApplicableType.SAT_VEHICLE)
            {
                VehicleData data = VehicleDataManager.Instance.GetData(kind);
                skinData = SkinDataManager.Instance.GetData(data.mDefaultSkin);
            }

            return skinData;
        }

        /// <summary>
        /// Only equipment subtypes 3 and 7 have an empty-slot placeholder icon; every other case
        /// gives an empty string.
        /// </summary>
        public static string GetSkinEmptyIcon(SkinApplicableType type, uint kind)
        {
            string icon = string.Empty;

            if (type == SkinApplicableType.SAT_EQUIPMENT)
            {
                EquipmentData data = EquipmentDataManager.Instance.GetData(kind);
                if (data.mSubType == 3)
                {
                    icon = "CS_UI_Icon_Hat_Empty";
                }
                else if (data.mSubType == 7)
                {
                    icon = "CS_UI_Icon_Glove_Empty";
                }
            }

            return icon;
        }

        /// <summary>
        /// Returns the first skin in the owned list whose applicable type and kind both match.
        /// Unknown skin kinds are skipped, and the result is null when nothing applies.
        /// </summary>
        public static SkinData GetSkinApplying(SkinApplicableType type, uint kind, List<uint> skins)
        {
            SkinData result = null;

            foreach (uint skin in skins)
            {
                SkinData data = SkinDataManager.Instance.GetData(skin);
                if (data != null && data.mApplicableType == (int)type && data.mApplicableKind == kind)
                {
                    result = data;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Prefers the first applying skin from the list, falls back to the item's default skin for
        /// this body, and returns Defines.INVALID_KIND when neither exists.
        /// </summary>
        public static uint GetSkinKindApplying(SkinApplicableType type, uint kind, BodyType body, List<uint> skins)
        {
            uint skinKind = Defines.INVALID_KIND;

            SkinData skinData = GetSkinApplying(type, kind, skins);
            if (skinData != null)
            {
                skinKind = skinData.mKind;
            }
            // Also falls back to the default when the applied skin's own kind equals INVALID_KIND,
            // because the check looks at the value rather than at skinData.
            if (skinKind == Defines.INVALID_KIND)
            {
                SkinData defaultSkinData = GetDefaultSkin(type, kind, body);
                if (defaultSkinData != null)
                {
                    skinKind = defaultSkinData.mKind;
                }
            }

            return skinKind;
        }

        /// <summary>
        /// A null skin, or one that is the default for any body type, is named after the item
        /// itself at QT_COMMON. Only a non-default skin shows its own name and quality.
        /// </summary>
        public static KeyValuePair<Quality, string> GetSkinAppliedName(SkinApplicableType type, uint kind, SkinData skin)
        {
            if (skin != null)
            {
                bool isDefault = false;
                for (ushort j = 0; j < (ushort)BodyType.BT_COUNT; ++j)
                {
                    if (GetDefaultSkin(type, kind, (BodyType)j) == skin)
                    {
                        isDefault = true;
                        break;
                    }
                }
                if (!isDefault)
                {
                    return new KeyValuePair<Quality, string>((Quality)skin.mQuality, skin.mName);
                }
            }

            return new KeyValuePair<Quality, string>(Quality.QT_COMMON, GetSkinApplicableName(type, kind));
        }

        /// <summary>
        /// Applies the quality color from the pair built by the other GetSkinAppliedName overload.
        /// </summary>
        public static string GetSkinAppliedName(KeyValuePair<Quality, string> name)
        {
            return GetQulityText(name.Key, name.Value);
        }

        //------------------------------------------------------------------------
        //
        //   SocialStatus.
        //
        //------------------------------------------------------------------------
        public static int GetSocialStatusWeightForSort(SocialStatusType status)
        {
            int result = 0;
            if (status == SocialStatusType.SST_OFFLINE)
            {
                result = 3;
            }
            else if (status == SocialStatusType.SST_ONLINE)
            {
                result = 0;
            }
            else if (status == SocialStatusType.SST_BATTLE_QUEUE)
            {
                result = 1;
            }
            else if (status == SocialStatusType.SST_BATTLE)
            {
                result = 2;
            }
            return result;
        }

        /// <summary>
        /// Unlisted statuses stay white.
        /// </summary>
        public static Color GetSocialStatusColor(SocialStatusType status)
        {
            Color result = Color.white;

            if (status == SocialStatusType.SST_OFFLINE)
            {
                result = new Color32(127, 127, 127, 255);
            }
            else if (status == SocialStatusType.SST_ONLINE)
            {
                result = new Color32(255, 255, 255, 255);
            }
            else if (status == SocialStatusType.SST_BATTLE_QUEUE)
            {
                result = new Color32(255, 255, 0, 255);
            }
            else if (status == SocialStatusType.SST_BATTLE)
            {
                result = new Color32(254, 25, 22, 255);
            }

            return result;
        }

        /// <summary>
        /// Every status except PMS_READY uses the same color, and unlisted statuses stay white.
        /// </summary>
        public static Color GetPartyMemberStatusColor(PartyMemberStatus status)
        {
            Color result = Color.white;

            if (status == PartyMemberStatus.PMS_UNREADY)
            {
                result = new Color32(255, 96, 0, 255);
            }
            else if (status == PartyMemberStatus.PMS_READY)
            {
                result = new Color32(12, 220, 80, 255);
            }
            else if (status == PartyMemberStatus.PMS_BATTLE_QUEUE)
            {
                result = new Color32(255, 96, 0, 255);
            }
            else if (status == PartyMemberStatus.PMS_BATTLE)
            {
                result = new Color32(255, 96, 0, 255);
            }

            return result;
        }

        /// <summary>
        /// Unlisted statuses keep TextDefines.TEXT_NONE.
        /// </summary>
        public static uint GetPartyMemberStatusName(PartyMemberStatus status)
        {
            uint result = TextDefines.TEXT_NONE;

            if (status == PartyMemberStatus.PMS_UNREADY)
            {
                result = 10212;
            }
            else if (status == PartyMemberStatus.PMS_READY)
            {
                result = 10213;
            }
            else if (status == PartyMemberStatus.PMS_BATTLE_QUEUE)
            {
                result = 10214;
            }
            else if (status == PartyMemberStatus.PMS_BATTLE)
            {
                result = 10215;
            }

            return result;
        }

        //------------------------------------------------------------------------
        //
        //   Progression.
        //
        //------------------------------------------------------------------------
        public static string GetLeaderboardRank(ushort rank)
        {
            if (rank == 0)
            {
                return TextDataManager.Instance.GetData(15013);
            }
            else
            {
                return rank.ToString();
            }
        }

        /// <summary>
        /// The slot is the first index whose required level in Defines.TalentLevelRequired equals
        /// the talent's. When nothing matches, the result is 0, which looks the same as a real slot
        /// 0.
        /// </summary>
        public static ushort GetTalentSlot(TalentData talent)
        {
            ushort slot = 0;

            for (ushort j = 0; j < Defines.NUM_TALENTS; ++j)
            {
                if (Defines.TalentLevelRequired[j] == talent.mLevelRequired)
                {
                    slot = j;
                    break;
                }
            }

            return slot;
        }

        /// <summary>
        /// Returns the value of the first stat entry of the requested type, or 0 when the skin has
        /// none.
        /// </summary>
        public static float GetCharacterSkinStat(CharacterSkinData skin, ItemStat stat)
        {
            float result = 0;

            for (ushort i = 0; i < skin.mStats.Length; ++i)
            {
                if (skin.mStats[i].mType == (int)stat)
                {
                    result = skin.mStats[i].mValue;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Only the three listed kinds have an index. Any other kind returns
        /// Defines.CHEST_PREMIUM_PURCHASE_COUNT, one past the last valid index, which callers can
        /// test for.
        /// </summary>
        public static ushort GetPremiumChestPurchaseIndex(uint kind)
        {
            ushort result = Defines.CHEST_PREMIUM_PURCHASE_COUNT;
            if (kind == 20001)
            {
                result = 0;
            }
            else if (kind == 40001)
            {
                result = 1;
            }
            else if (kind == 40002)
            {
                result = 2;
            }
            return result;
        }

        /// <summary>
        /// Only one kind has an index; every other kind returns Defines.CHEST_PREMIUM_OPEN_COUNT in
        /// the same way.
        /// </summary>
        public static ushort GetPremiumChestOpenIndex(uint kind)
        {
            ushort result = Defines.CHEST_PREMIUM_OPEN_COUNT;
            if (kind == 20001)
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Badge qualities map one step up onto item qualities: BQ_NORMAL becomes QT_UNCOMMON,
        /// while BQ_RARE and BQ_EPIC keep their names. Anything else becomes QT_COMMON. Badge names
        /// and colors in the reward helpers go through this mapping.
        /// </summary>
        public static Quality GetBadgeQuality(BadgeQuality badgeQuality)
        {
            Quality result = Quality.QT_COMMON;

            if (badgeQuality == BadgeQuality.BQ_NORMAL)
            {
                result = Quality.QT_UNCOMMON;
            }
            else if (badgeQuality == BadgeQuality.BQ_RARE)
            {
                result = Quality.QT_RARE;
            }
            else if (badgeQuality == BadgeQuality.BQ_EPIC)
            {
                result = Quality.QT_EPIC;
            }

            return result;
        }

        public static uint GetBadgeQualityName(BadgeQuality badgeQuality)
        {
            uint result = TextDefines.TEXT_NONE;

            if (badgeQuality == BadgeQuality.BQ_NORMAL)
            {
                result = 15323;
            }
            else if (badgeQuality == BadgeQuality.BQ_RARE)
            {
                result = 15324;
            }
            else if (badgeQuality == BadgeQuality.BQ_EPIC)
            {
                result = 15325;
            }

            return result;
        }

        /// <summary>
        /// Unlisted qualities stay white.
        /// </summary>
        public static Color GetBadgeBackgroundColor(BadgeQuality badgeQuality)
        {
            Color result = Color.white;

            if (badgeQuality == BadgeQuality.BQ_NORMAL)
            {
                result = new Color32(40, 240, 186, 255);
            }
            else if (badgeQuality == BadgeQuality.BQ_RARE)
            {
                result = new Color32(40, 195, 240, 255);
            }
            else if (badgeQuality == BadgeQuality.BQ_EPIC)
            {
                result = new Color32(213, 106, 248, 255);
            }

            return result;
        }

        /// <summary>
        /// Unlisted slots keep TextDefines.TEXT_NONE.
        /// </summary>
        public static uint GetBadgeSlotName(BadgeSlot badgeSlot)
        {
            uint result = TextDefines.TEXT_NONE;

            if (badgeSlot == BadgeSlot.BST_NONE)
            {
                result = 15326;
            }
            else if (badgeSlot == BadgeSlot.BST_1)
            {
                result = 15327;
            }
            else if (badgeSlot == BadgeSlot.BST_2)
            {
                result = 15328;
            }

            return result;
        }

        public static string GetBadgeBorder(BadgeSlot slot, BadgeQuality quality, ushort rank)
        {
            // Uses the numeric slot, quality and rank. For example, slot 1, quality 2 and rank 3
            // give "CS_UI_Badge_Border_1_2_3".
            return string.Format("CS_UI_Badge_Border_{0}_{1}_{2}", (ushort)slot, (ushort)quality, rank);
        }

        /// <summary>
        /// Casts the stored slot and quality fields to their enums and forwards them to the other
        /// overload.
        /// </summary>
        public static string GetBadgeBorder(BadgeData data, ushort rank)
        {
            return GetBadgeBorder((BadgeSlot)data.mSlot, (BadgeQuality)data.mQuality, rank);
        }

        public static ushort GetBadgeMaxLevel(ushort rank)
        {
            // Ten levels per rank, so rank 3 allows level 30. The result is cast to ushort, so it
            // wraps once rank*10 exceeds 65535.
            return (ushort)(rank * 10);
        }

        /// <summary>
        /// Only the three level-upgrade materials give experience; every other currency gives 0.
        /// </summary>
        public static long GetBadgeMaterialExperience(CurrencyType material)
        {
            long result = 0;

            if (material == CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_0)
            {
                result = 1000;
            }
            else if (material == CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_1)
            {
                result = 3000;
            }
            else if (material == CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_2)
            {
                result = 5000;
            }

            return result;
        }

        /// <summary>
        /// Each of the three level-upgrade materials costs the same 2500, and every other currency
        /// costs 0.
        /// </summary>
        public static long GetBadgeMaterialCost(CurrencyType material)
        {
            long result = 0;

            if (material == CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_0)
            {
                result = 2500;
            }
            else if (material == CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_1)
            {
                result = 2500;
            }
            else if (material == CurrencyType.CRT_BADGE_LEVEL_UPGRADE_MATERIAL_2)
            {
                result = 2500;
            }

            return result;
        }

        /// <summary>
        /// An instance method, unlike the rest of the class, so it needs a Utility object to call.
        /// It maps qualities to 5, 10 and 20, and unlisted qualities to 0.
        /// </summary>
        public long GetBadgeSalvageBaseMaterial(BadgeQuality quality)
        {
            long result = 0;

            if (quality == BadgeQuality.BQ_NORMAL)
            {
                result = 5;
            }
            else if (quality == BadgeQuality.BQ_RARE)
            {
                result = 10;
            }
            else if (quality == BadgeQuality.BQ_EPIC)
            {
                result = 20;
            }

            return result;
        }

        /// <summary>
        /// The number of stats grows with badge quality, one per step; unlisted qualities give 0.
        /// </summary>
        public static ushort GetBadgeNumStats(BadgeQuality quality)
        {
            ushort result = 0;

            if (quality == BadgeQuality.BQ_NORMAL)
            {
                result = 1;
            }
            else if (quality == BadgeQuality.BQ_RARE)
            {
                result = 2;
            }
            else if (quality == BadgeQuality.BQ_EPIC)
            {
                result = 3;
            }

            return result;
        }

        /// <summary>
        /// Returns an empty string when the stat has no data entry.
        /// </summary>
        public static string GetBadgeStatName(BadgeStat stat)
        {
            string result = string.Empty;

            BadgeStatData data = BadgeStatDataManager.Instance.GetData((ushort)stat);
            if( data != null )
            {
                result = data.mName;
            }

            return result;
        }

        public static string GetBadgeAbilityDescription(BadgeAbilityData ability, ushort rank)
        {
            // Reads the value for the rank at offset 4 in mData, so the array needs at least 5 +
            // rank entries. The "0.#%" format multiplies by 100 and keeps at most one decimal:
            // 0.125 becomes "12.5%" and 0.1234 becomes "12.3%".
            string result = string.Format(ability.mDescription, ability.mData[4 + rank].ToString("0.#%"));

            return result;
        }

        /// <summary>
        /// SA_DURABILITY reuses the same text ID that GetStatName returns for IS_DURABILITY.
        /// Unlisted attributes keep TextDefines.TEXT_NONE.
        /// </summary>
        public static uint GetSkinAttributeName(SkinAttribute attribute)
        {
            uint result = TextDefines.TEXT_NONE;

            if (attribute == SkinAttribute.SA_MONEY_BONUS)
            {
                result = 15025;
            }
            else if (attribute == SkinAttribute.SA_CAPACITY)
            {
                result = 15026;
            }
            else if (attribute == SkinAttribute.SA_DURABILITY)
            {
                result = 9015;
            }
            else if (attribute == SkinAttribute.SA_DAMAGE)
            {
                result = 10328;
            }
            else if (attribute == SkinAttribute.SA_HEALTH)
            {
                result = 10329;
            }
            else if (attribute == SkinAttribute.SA_VEHICLE_DAMAGE)
            {
                result = 10330;
            }
            else if (attribute == SkinAttribute.SA_VEHICLE_DURABILITY)
            {
                result = 10331;
            }

            return result;
        }

        /// <summary>
        /// Normalizes data into [min, max] and colors it by quarter: uncommon, rare, epic, then
        /// legendary. For example, min 10, max 20 and data 16 give 0.6, which is epic. Values
        /// outside the range fall into the end bands.
        /// </summary>
        public static Color GetSkinAttributeDataColor(float data, float min, float max)
        {
            Quality quality;
            // When max equals min, this float division does not throw. It yields infinity or NaN,
            // and NaN fails every comparison and so lands in the legendary band.
            float q = (data - min) / (max - min);
            if (q < 0.25f)
            {
                quality = Quality.QT_UNCOMMON;
            }
            else if (q < 0.5f)
            {
                quality = Quality.QT_RARE;
            }
            else if (q < 0.75f)
            {
                quality = Quality.QT_EPIC;
            }
            else
            {
                quality = Quality.QT_LEGENDARY;
            }
            return GetQualityColor(quality);
        }

        /// <summary>
        /// Counts the attribute entries whose type is non-zero; type 0 marks an empty entry.
        /// </summary>
        public static ushort GetSkinNumAttributes(SkinStats skin)
        {
            ushort num = 0;

            for (ushort i = 0; i < skin.mAttribute.Length; ++i)
            {
                if (skin.mAttribute[i].mType != 0)
                {
                    ++num;
                }
            }

            return num;
        }

        /// <summary>
        /// Adds up every entry of the requested type, so duplicate entries add together. The result
        /// is 0 when the attribute is absent.
        /// </summary>
        public static float GetSkinAttribute(SkinStats skin, SkinAttribute attribute)
        {
            float result = 0;

            for (ushort i = 0; i < skin.mAttribute.Length; ++i)
            {
                if (skin.mAttribute[i].mType == (int)attribute)
                {
                    result += skin.mAttribute[i].mData;
                }
            }

            return result;
        }

        /// <summary>
        /// Sums a linear score A[type] + B[type] * value over the skin's filled attribute entries.
        /// It also builds the lowest and highest possible totals from each type's global data
        /// minimum and maximum. All three outputs stay 0 when the skin kind is unknown.
        /// </summary>
        public static void GetSkinValue(SkinStats skin, out float skinValue, out float skinValueMin, out float skinValueMax)
        {
            skinValue = 0;
            skinValueMin = 0;
            skinValueMax = 0;

            SkinData data = SkinDataManager.Instance.GetData(skin.mKind);
            if (data != null)
            {
                // Iterates up to Defines.MAX_SKIN_ATTRIBUTES rather than the array length, so
                // mAttribute must hold at least that many entries.
                for (int i = 0; i < Defines.MAX_SKIN_ATTRIBUTES; ++i)
                {
                    if (skin.mAttribute[i].mType != 0)
                    {
                        ushort type = skin.mAttribute[i].mType;
                        float d = skin.mAttribute[i].mData;

                        float min, max;
                        AttributeRandomDataManager.Instance.GetMinMax(data.mAttributeRandomGroup, type, out min, out max);
                        float minRandomDataMin = AttributeRandomDataManager.Instance.GetDataMin(type);
                        float maxRandomDataMax = AttributeRandomDataManager.Instance.GetDataMax(type);
                        
                        // The attribute type indexes the coefficient tables. For example, with A =
                        // 1, B = 2 and data 3, the value is 7.
                        float value = Defines.CALCULATE_VALUE_COEF_A[type] + Defines.CALCULATE_VALUE_COEF_B[type] * d;
                        float minValue = Defines.CALCULATE_VALUE_COEF_A[type] + Defines.CALCULATE_VALUE_COEF_B[type] * minRandomDataMin;
                        float maxValue = Defines.CALCULATE_VALUE_COEF_A[type] + Defines.CALCULATE_VALUE_COEF_B[type] * maxRandomDataMax;
                        skinValue += value;
                        skinValueMin += minValue;
                        skinValueMax += maxValue;
                    }
                }
            }
        }

        public static string GetTenThousandText(float value)
        {
            // Divides by ten thousand and keeps up to two decimals before appending the unit text.
            // For example, 123456 becomes "12.35" and 20000 becomes "2" followed by the unit.
            string result = (value / 10000).ToString("0.##") + TextDataManager.Instance.GetData(15028);

            return result;
        }

        /// <summary>
        /// Unlisted nameplates keep TextDefines.TEXT_NONE. GetNameplateDesc covers the same four
        /// values.
        /// </summary>
        public static uint GetNameplateName(Nameplate nameplate)
        {
            uint result = TextDefines.TEXT_NONE;
            if (nameplate == Nameplate.NP_NONE)
            {
                result = 15043;
            }
            else if (nameplate == Nameplate.NP_WEALTH_16M)
            {
                result = 15044;
            }
            else if (nameplate == Nameplate.NP_WEALTH_RANK_100)
            {
                result = 15045;
            }
            else if (nameplate == Nameplate.NP_WEALTH_RANK_10)
            {
                result = 15046;
            }
            return result;
        }

        public static uint GetNameplateDesc(Nameplate nameplate)
        {
            uint result = TextDefines.TEXT_NONE;
            if (nameplate == Nameplate.NP_NONE)
            {
                result = 15047;
            }
            else if (nameplate == Nameplate.NP_WEALTH_16M)
            {
                result = 15048;
            }
            else if (nameplate == Nameplate.NP_WEALTH_RANK_100)
            {
                result = 15049;
            }
            else if (nameplate == Nameplate.NP_WEALTH_RANK_10)
            {
                result = 15050;
            }
            return result;
        }

        /// <summary>
        /// Picks the sprite and color by comparing the two values. An increase uses the arrow as
        /// authored; a decrease uses the same arrow rotated 180 degrees about X, which flips it
        /// vertically. Equal values use a separate sprite with no rotation. The sprite is fetched
        /// from the GUI bundle on every call.
        /// </summary>
        public static void SetCompareArrow(float current, float prev, Image arrow)
        {
            if (current > prev)
            {
                arrow.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Reforge_Arrow");
                arrow.color = new Color32(25, 199, 55, 255);
                arrow.transform.localRotation = Quaternion.identity;
            }
            else if (current < prev)
            {
                arrow.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Reforge_Arrow");
                arrow.color = new Color32(188, 49, 30, 255);
                arrow.transform.localRotation = Quaternion.Euler(180, 0, 0);
            }
            else
            {
                arrow.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Reforge_Equal");
                arrow.color = new Color32(216, 234, 41, 255);
                arrow.transform.localRotation = Quaternion.identity;
            }
        }


        //------------------------------------------------------------------------
        //
        //   Chat.
        //
        //------------------------------------------------------------------------
        public static uint GetChatChannelName(ChatChannel channel)
        {
            uint result = TextDefines.TEXT_NONE;

            if (channel == ChatChannel.CC_NONE)
            {
                result = 0;
            }
            else if (channel == ChatChannel.CC_PARTY)
            {
                result = 10282;
            }
            else if (channel == ChatChannel.CC_WHISPER)
            {
                result = 0;
            }

            return result;
        }

        //------------------------------------------------------------------------
        //
        //   Reward.
        //
        //------------------------------------------------------------------------
        public static string GetRewardName(Reward reward)
        {
            if (reward.mType == (ushort)RewardType.RT_MOENY)
            {
                CurrencyType currencyType = (CurrencyType)reward.mData[0];
                // Currency names are colored only for the reforge materials, following
                // GetCurrencyColoredText.
                return Utility.GetCurrencyColoredText(currencyType, TextDataManager.Instance.GetData(Utility.GetCurrencyName(currencyType)));
            }
            else if (reward.mType == (ushort)RewardType.RT_SKIN)
            {
                SkinData data = SkinDataManager.Instance.GetData(reward.mData[0]);
                if (data != null)
                {
                    return Utility.GetQulityText((Quality)data.mQuality, data.mName);
                }
            }
            else if (reward.mType == (ushort)RewardType.RT_CHARACTER)
            {
                UnitData data = UnitDataManager.Instance.GetData(reward.mData[0]);
                if (data != null)
                {
                    return data.mName;
                }
            }
            else if (reward.mType == (ushort)RewardType.RT_CHEST)
            {
                ChestData data = ChestDataManager.Instance.GetData(reward.mData[0]);
                if (data != null)
                {
                    return data.mName;
                }
            }
            else if (reward.mType == (ushort)RewardType.RT_BADGE)
            {
                BadgeData data = BadgeDataManager.Instance.GetData(reward.mData[0]);
                if (data != null)
                {
                    return Utility.GetQulityText(Utility.GetBadgeQuality((BadgeQuality)data.mQuality), data.mName);
                }
            }
            else if (reward.mType == (ushort)RewardType.RT_CHIP)
            {
                ChipData data = ChipDataManager.Instance.GetData(reward.mData[0]);
                if (data != null)
                {
                    // A chip is named after its prototype, a character or a badge, with the chip
                    // suffix text appended.
                    if (data.mType == (ushort)ChipType.CPT_CHARACTER)
                    {
                        UnitData unit = UnitDataManager.Instance.GetData(data.mPrototypeKind);
                        if (unit != null)
                        {
                            return unit.mName + TextDataManager.Instance.GetData(TextDefines.TEXT_CHIP);
                        }
                    }
                    else if (data.mType == (ushort)ChipType.CPT_BADGE)
                    {
                        BadgeData badge = BadgeDataManager.Instance.GetData(data.mPrototypeKind);
                        if (badge != null)
                        {
                            return Utility.GetQulityText(Utility.GetBadgeQuality((BadgeQuality)badge.mQuality), badge.mName) + TextDataManager.Instance.GetData(TextDefines.TEXT_CHIP);
                        }
                    }
                }
            }
            else if (reward.mType == (ushort)RewardType.RT_CHARACTER_SKIN)
            {
                CharacterSkinData data = CharacterSkinDataManager.Instance.GetData(reward.mData[0]);
                if (data != null)
                {
                    UnitData unitData = UnitDataManager.Instance.GetData(data.mApplicable);
                    if (unitData != null)
                    {
                        // Built as unit name, then a space text, then the skin name inserted into
                        // the character-skin template.
                        return unitData.mName + TextDataManager.Instance.GetData(TextDefines.TEXT_SPACE) + string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_CHARACTER_SKIN_NAME), data.mName);
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Only skins, badges and badge chips have a quality color. Everything else, including data
        /// that cannot be found, is white.
        /// </summary>
        public static Color GetRewardNameColor(Reward reward)
        {
            if (reward.mType == (ushort)RewardType.RT_SKIN)
            {
                SkinData data = SkinDataManager.Instance.GetData(reward.mData[0]);
                if (data != null)
                {
                    return GetQualityColor((Quality)data.mQuality);
                }
            }
            else if (reward.mType == (ushort)RewardType.RT_BADGE)
            {
                BadgeData data = BadgeDataManager.Instance.GetData(reward.mData[0]);
                if (data != null)
                {
                    return Utility.GetQualityColor(Utility.GetBadgeQuality((BadgeQuality)data.mQuality));
                }
            }
            else if (reward.mType == (ushort)RewardType.RT_CHIP)
            {
                ChipData data = ChipDataManager.Instance.GetData(reward.mData[0]);
                if( data != null && data.mType == (ushort)ChipType.CPT_BADGE )
                {
                    BadgeData badge = BadgeDataManager.Instance.GetData(data.mPrototypeKind);
                    if( badge != null )
                    {
                        return Utility.GetQualityColor(Utility.GetBadgeQuality((BadgeQuality)badge.mQuality));
                    }
                }
            }

            return new Color32(255, 255, 255, 255);
        }

        /// <summary>
        /// Returns empty for a null reward, null data or data shorter than two entries, because
        /// mData[1] holds the count. Money always shows its amount. Skins, chests, badges and chips
        /// show it only when it is above 1 or when forceCounted is set. Other types never show a
        /// count.
        /// </summary>
        public static string GetRewardCount(Reward reward, bool forceCounted = false)
        {
            if( reward == null )
            {
                return string.Empty;
            }
            if (reward.mData == null)
            {
                return string.Empty;
            }
            if( reward.mData.Length < 2 )
            {
                return string.Empty;
            }
            if (reward.mType == (ushort)RewardType.RT_MOENY)
            {
                // "N0" adds group separators according to the current culture. For example, 1500
                // becomes "1,500" under an English culture.
                return reward.mData[1].ToString("N0");
            }
            else if (reward.mType == (ushort)RewardType.RT_SKIN ||
                reward.mType == (ushort)RewardType.RT_CHEST ||
                reward.mType == (ushort)RewardType.RT_BADGE ||
                reward.mType == (ushort)RewardType.RT_CHIP)
            {
                uint count = reward.mData[1];
                if (forceCounted || count > 1)
                {
                    return count.ToString("N0");
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Combines the name and count through the name-times-count template. When GetRewardCount
        /// gives an empty string, only the name is returned.
        /// </summary>
        public static string GetRewardCountedName(Reward reward)
        {
            string rewardName = Utility.GetRewardName(reward);
            string rewardCount = Utility.GetRewardCount(reward);
            if( !string.IsNullOrEmpty(rewardCount) )
            {
                return string.Format(TextDataManager.Instance.GetData(TextDefines.TEXT_NAME_X_COUNT), rewardName, rewardCount);
            }
            return rewardName;
        }

        /// <summary>
        /// Packs slot and quality into one index, three qualities per slot. For example, slot 2 and
        /// quality 1 give 7, and ApplyRewardRandomIcon unpacks that as 7 / 3 = 2 and 7 % 3 = 1. The
        /// scheme needs the quality value to be below 3.
        /// </summary>
        public static int GetRewardBadgeRandomIndex(BadgeSlot slot, BadgeQuality quality)
        {
            return (int)slot * 3 + (int)quality;
        }

        /// <summary>
        /// Instantiates one icon prefab under parent, chosen by reward type, and fills in its
        /// sprites. If the data lookup fails, the prefab keeps its authored sprite. An unlisted
        /// reward type, or a chip of an unlisted chip type, creates nothing. When adjust is set,
        /// the icon is rescaled to the parent's height.
        /// </summary>
        public static void ApplyRewardIcon(RectTransform parent, Reward reward, bool adjust)
        {
            if (reward.mType == (ushort)RewardType.RT_MOENY)
            {
                CurrencyType currencyType = (CurrencyType)reward.mData[0];
                // Passing false to Instantiate keeps the prefab's local layout under the new
                // parent.
                GameObject go = GameObject.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("RewardIcon_Default"), parent, false);
                Image icon = go.GetComponent<Image>();
                icon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetCurrencyIcon(currencyType));

                if (adjust)
                {
                    // Icons built from the default prefab are scaled to 85% of the parent's
                    // height; character, badge and chip icons use 100%.
                    Utility.AdjustRewardIcon(go, 0.85f);
                }
            }
            else if (reward.mType == (ushort)RewardType.RT_SKIN)
            {
                GameObject go = GameObject.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("RewardIcon_Default"), parent, false);
                Image icon = go.GetComponent<Image>();
                SkinData skinData = SkinDataManager.Instance.GetData(reward.mData[0]);
                if (skinData != null)
                {
                    // Skin icons come from the Icon bundle, while every other reward sprite here
                    // comes from the GUI bundle.
                    icon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.Icon).GetAsset<Sprite>(skinData.mIcon);
                }

                if (adjust)
                {
                    Utility.AdjustRewardIcon(go, 0.85f);
                }
            }
            else if (reward.mType == (ushort)RewardType.RT_CHEST)
            {
                GameObject go = GameObject.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("RewardIcon_Default"), parent, false);
                Image icon = go.GetComponent<Image>();
                ChestData chestData = ChestDataManager.Instance.GetData(reward.mData[0]);
                if (chestData != null)
                {
                    icon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(chestData.mIcon);
                }

                if (adjust)
                {
                    Utility.AdjustRewardIcon(go, 0.85f);
                }
            }
            else if (reward.mType == (ushort)RewardType.RT_CHARACTER)
            {
                GameObject go = GameObject.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("RewardIcon_Character"), parent, false);
                Image icon = go.GetComponent<Image>();
                UnitData unitData = UnitDataManager.Instance.GetData(reward.mData[0]);
                if (unitData != null)
                {
                    // Characters show the portrait of their default character skin, not a sprite
                    // of their own.
                    CharacterSkinData skinData = CharacterSkinDataManager.Instance.GetData(unitData.mDefaultSkin);
                    if (skinData != null)
                    {
                        icon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(skinData.mPortrait);
                    }
                }

                if (adjust)
                {
                    Utility.AdjustRewardIcon(go, 1.0f);
                }
            }
            else if (reward.mType == (ushort)RewardType.RT_BADGE)
            {
                BadgeData badgeData = BadgeDataManager.Instance.GetData(reward.mData[0]);
                GameObject go = GameObject.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("RewardIcon_Badge"), parent, false);
                if (badgeData != null)
                {
                    Image border = go.GetComponent<Image>();
                    // Badge rewards always draw the border for Defines.BADGE_DEFAULT_RANK,
                    // whatever rank the badge is later upgraded to.
                    border.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetBadgeBorder(badgeData, Defines.BADGE_DEFAULT_RANK));
                    Image icon = go.transform.Find("Icon").GetComponent<Image>();
                    icon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(badgeData.mIcon);
                }

                if (adjust)
                {
                    Utility.AdjustRewardIcon(go, 1.0f);
                }
            }
            else if (reward.mType == (ushort)RewardType.RT_CHIP)
            {
                ChipData chipData = ChipDataManager.Instance.GetData(reward.mData[0]);
                if (chipData != null)
                {
                    if (chipData.mType == (ushort)ChipType.CPT_CHARACTER)
                    {
                        GameObject go = GameObject.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("RewardIcon_Chip_Character"), parent, false);
                        UnitData unitData = UnitDataManager.Instance.GetData(chipData.mPrototypeKind);
                        if (unitData != null)
                        {
                            CharacterSkinData skinData = CharacterSkinDataManager.Instance.GetData(unitData.mDefaultSkin);
                            Image icon = go.transform.Find("IconGroup/Icon").GetComponent<Image>();
                            if (skinData != null)
                            {
                                icon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(skinData.mPortrait);
                            }
                        }

                        if (adjust)
                        {
                            Utility.AdjustRewardIcon(go, 1.0f);
                        }
                    }
                    else if (chipData.mType == (ushort)ChipType.CPT_BADGE)
                    {
                        BadgeData badgeData = BadgeDataManager.Instance.GetData(chipData.mPrototypeKind);
                        GameObject go = GameObject.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("RewardIcon_Chip_Badge"), parent, false);
                        Image background = go.transform.Find("IconGroup/Background").GetComponent<Image>();
                        if (badgeData != null)
                        {
                            background.color = Utility.GetBadgeBackgroundColor((BadgeQuality)badgeData.mQuality);
                            Image border = go.transform.Find("IconGroup/Border").GetComponent<Image>();
                            border.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetBadgeBorder(badgeData, Defines.BADGE_DEFAULT_RANK));
                            Image icon = border.transform.Find("Icon").GetComponent<Image>();
                            icon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(badgeData.mIcon);
                        }

                        if (adjust)
                        {
                            Utility.AdjustRewardIcon(go, 1.0f);
                        }
                    }
                }
            }
            else if (reward.mType == (ushort)RewardType.RT_CHARACTER_SKIN)
            {
                CharacterSkinData characterSkinData = CharacterSkinDataManager.Instance.GetData(reward.mData[0]);
                GameObject go = GameObject.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("RewardIcon_Character"), parent, false);
                Image icon = go.GetComponent<Image>();
                if (characterSkinData != null)
                {
                    icon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(characterSkinData.mPortrait);
                }

                if (adjust)
                {
                    Utility.AdjustRewardIcon(go, 1.0f);
                }
            }
        }

        /// <summary>
        /// Builds placeholder icons for randomized rewards, which use random-portrait or
        /// random-badge sprites instead of a specific item. Only characters, badges and chips are
        /// handled; other types create nothing.
        /// </summary>
        public static void ApplyRewardRandomIcon(RectTransform parent, Reward reward, bool adjust)
        {
            if (reward.mType == (ushort)RewardType.RT_CHARACTER)
            {
                GameObject go = GameObject.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("RewardIcon_Character"), parent, false);
                Image icon = go.GetComponent<Image>();
                icon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Character_Portrait_Random");

                if (adjust)
                {
                    Utility.AdjustRewardIcon(go, 1.0f);
                }
            }
            else if (reward.mType == (ushort)RewardType.RT_BADGE)
            {
                // For a random badge, mData[0] is the index packed by GetRewardBadgeRandomIndex.
                // Dividing by 3 gives the slot, and the remainder gives the quality.
                int index = (int)reward.mData[0];
                GameObject go = GameObject.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("RewardIcon_Badge"), parent, false);
                Image border = go.GetComponent<Image>();
                border.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetBadgeBorder((BadgeSlot)(index / 3), (BadgeQuality)(index % 3), Defines.BADGE_DEFAULT_RANK));
                Image icon = go.transform.Find("Icon").GetComponent<Image>();
                icon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Badge_Icon_Random");

                if (adjust)
                {
                    Utility.AdjustRewardIcon(go, 1.0f);
                }
            }
            else if (reward.mType == (ushort)RewardType.RT_CHIP)
            {
                // For a random chip, mData[0] is the chip type, and for badge chips mData[1] is
                // the packed slot/quality index.
                ChipType chipType = (ChipType)reward.mData[0];
                if (chipType == ChipType.CPT_CHARACTER)
                {
                    GameObject go = GameObject.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("RewardIcon_Chip_Character"), parent, false);
                    Image icon = go.transform.Find("IconGroup/Icon").GetComponent<Image>();
                    icon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Character_Portrait_Random");

                    if (adjust)
                    {
                        Utility.AdjustRewardIcon(go, 1.0f);
                    }
                }
                else if (chipType == ChipType.CPT_BADGE)
                {
                    int index = (int)reward.mData[1];
                    GameObject go = GameObject.Instantiate<GameObject>(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("RewardIcon_Chip_Badge"), parent, false);
                    Image background = go.transform.Find("IconGroup/Background").GetComponent<Image>();
                    background.color = Utility.GetBadgeBackgroundColor((BadgeQuality)(index % 3));
                    Image border = go.transform.Find("IconGroup/Border").GetComponent<Image>();
                    border.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(Utility.GetBadgeBorder((BadgeSlot)(index / 3), (BadgeQuality)(index % 3), Defines.BADGE_DEFAULT_RANK));
                    Image icon = border.transform.Find("Icon").GetComponent<Image>();
                    icon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>("CS_UI_Badge_Icon_Random");

                    if (adjust)
                    {
                        Utility.AdjustRewardIcon(go, 1.0f);
                    }
                }
            }
        }

        /// <summary>
        /// Scales the icon uniformly so that its height equals scalar times the parent's height.
        /// For example, a parent 100 high, an icon 200 high and a scalar of 0.85 give a scale of
        /// 0.425. Both the object and its parent must carry a RectTransform.
        /// </summary>
        public static void AdjustRewardIcon(GameObject go, float scalar)
        {
            RectTransform rtgo = go.transform as RectTransform;
            RectTransform rtparent = rtgo.parent as RectTransform;

            float size = rtparent.sizeDelta.y * scalar / rtgo.sizeDelta.y;
            rtgo.localScale = new Vector3(size, size, 1.0f);
        }

        /// <summary>
        /// The bool is true only when a quality could be found, which happens for skins, badges and
        /// badge chips. Otherwise it is false and the quality is a placeholder QT_COMMON.
        /// </summary>
        public static KeyValuePair<bool, Quality> GetRewardQuality(Reward reward)
        {
            KeyValuePair<bool, Quality> result = new KeyValuePair<bool, Quality>(false, Quality.QT_COMMON);
            if (reward.mType == (ushort)RewardType.RT_SKIN)
            {
                SkinData data = SkinDataManager.Instance.GetData(reward.mData[0]);
                if (data != null)
                {
                    result = new KeyValuePair<bool, Quality>(true, (Quality)data.mQuality);
                }
            }
            else if (reward.mType == (ushort)RewardType.RT_BADGE)
            {
                BadgeData data = BadgeDataManager.Instance.GetData(reward.mData[0]);
                if (data != null)
                {
                    result = new KeyValuePair<bool, Quality>(true, Utility.GetBadgeQuality((BadgeQuality)data.mQuality));
                }
            }
            else if (reward.mType == (ushort)RewardType.RT_CHIP)
            {
                ChipData data = ChipDataManager.Instance.GetData(reward.mData[0]);
                if (data != null && data.mType == (ushort)ChipType.CPT_BADGE)
                {
                    BadgeData badge = BadgeDataManager.Instance.GetData(data.mPrototypeKind);
                    if (badge != null)
                    {
                        result = new KeyValuePair<bool, Quality>(true, Utility.GetBadgeQuality((BadgeQuality)badge.mQuality));
                    }
                }
            }
            return result;
        }

        //------------------------------------------------------------------------
        //
        //   Time.
        //
        //------------------------------------------------------------------------
        public static string GetTimeString(long time)
        {
            if (time == 0)
            {
                return time.ToString() + TextDataManager.Instance.GetData(TextDefines.TEXT_SECOND);
            }

            string str = string.Empty;

            if (time >= 86400)
            {
                long days = time / 86400;
                str += days.ToString() + TextDataManager.Instance.GetData(TextDefines.TEXT_DAY);
                time -= days * 86400;
            }

            if (time >= 3600)
            {
                long hours = time / 3600;
                str += hours.ToString() + TextDataManager.Instance.GetData(TextDefines.TEXT_HOUR);
                time -= hours * 3600;
            }

            if (time >= 60)
            {
                long minutes = time / 60;
                str += minutes.ToString() + TextDataManager.Instance.GetData(TextDefines.TEXT_MINUTE);
                time -= minutes * 60;
            }

            if (time > 0)
            {
                str += time.ToString() + TextDataManager.Instance.GetData(TextDefines.TEXT_SECOND);
            }

            return str;
        }

        public static string GetTimeShortString(long time)
        {
            // Anything of a day or more is shown only as days, rounded up. For example, 90000
            // seconds (about 1.04 days) shows as 2 days, while 86400 shows as 1. Shorter spans use
            // hh:mm:ss.
            TimeSpan span = TimeSpan.FromSeconds(time);
            if( span.Days > 0 )
            {
                int dayCount = 0;
                // Works in float, so a tiny remainder within Mathf.Approximately's tolerance
                // counts as a whole day and is not rounded up.
                if (Mathf.Approximately((float)span.TotalDays - span.Days, 0))
                {
                    dayCount = span.Days;
                }
                else
                {
                    dayCount = span.Days + 1;
                }
                return dayCount.ToString() + TextDataManager.Instance.GetData(TextDefines.TEXT_DAY);
            }
            return string.Format("{0}:{1}:{2}", span.Hours.ToString("00"), span.Minutes.ToString("00"), span.Seconds.ToString("00"));
        }

        /// <summary>
        /// Shows only the largest whole unit, rounding down, with a year of 365 days and a month of
        /// 30 days. For example, 5000000 seconds gives 57 days. Anything under a minute, including
        /// 0 and negative values, shows as 1 minute.
        /// </summary>
        public static string GetRoughTimeString(long time)
        {
            string str = string.Empty;

            if (time >= 31536000)
            {
                long years = time / 31536000;
                str = years.ToString() + TextDataManager.Instance.GetData(TextDefines.TEXT_YEAR);
            }
            else if (time >= 2592000)
            {
                long months = time / 2592000;
                str = months.ToString() + TextDataManager.Instance.GetData(TextDefines.TEXT_MONTH);
            }
            else if (time >= 86400)
            {
                long days = time / 86400;
                str = days.ToString() + TextDataManager.Instance.GetData(TextDefines.TEXT_DAY);
            }
            else if (time >= 3600)
            {
                long hours = time / 3600;
                str = hours.ToString() + TextDataManager.Instance.GetData(TextDefines.TEXT_HOUR);
            }
            else if (time >= 60)
            {
                long minutes = time / 60;
                str = minutes.ToString() + TextDataManager.Instance.GetData(TextDefines.TEXT_MINUTE);
            }
            else
            {
                str = 1.ToString() + TextDataManager.Instance.GetData(TextDefines.TEXT_MINUTE);
            }

            return str;
        }

        //------------------------------------------------------------------------
        //
        //   Event.
        //
        //------------------------------------------------------------------------
        public static uint GetEventName(EventType type)
        {
            uint result = TextDefines.TEXT_NONE;
            if (type == EventType.ET_LOGIN_BONUS)
            {
                result = 15128;
            }
            else if (type == EventType.ET_ONLINE_BONUS)
            {
                result = 15129;
            }
            else if (type == EventType.ET_RECHARGE_DAILY)
            {
                result = 15130;
            }
            else if (type == EventType.ET_RECHARGE_ACCUMULATE)
            {
                result = 15131;
            }
            else if (type == EventType.ET_RECHARGE_LEADERBOARD)
            {
                result = 15132;
            }
            else if (type == EventType.ET_RAFFLE)
            {
                result = 15133;
            }
            return result;
        }

        //------------------------------------------------------------------------
        //
        //   Battle.
        //
        //------------------------------------------------------------------------
        public static Unit GetLocalUnit()
        {
            Unit unit = null;

            StageBattle stage = StageManager.Instance.GetCurrentStage() as StageBattle;
            if (stage != null)
            {
                unit = stage.GetBattle().GetLocalUnit();
            }

            return unit;
        }

        /// <summary>
        /// Uses the same stage check as GetLocalUnit: the result is null outside a StageBattle.
        /// </summary>
        public static LocalController GetLocalController()
        {
            LocalController controller = null;

            StageBattle stage = StageManager.Instance.GetCurrentStage() as StageBattle;
            if (stage != null)
            {
                controller = stage.GetLocalController();
            }

            return controller;
        }
    }
}
