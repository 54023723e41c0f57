/*
 * Keeps the statistics for the current level and the whole run: value spawned, discovered, broken,
 * destroyed, extracted and remaining, player deaths and damage taken, with losses and hauling
 * credited to players. `Tick` runs every frame. It opens and closes levels, refreshes a per-frame
 * snapshot (`Last`) of every tracked valuable and container, and runs the periodic polls. The
 * event hooks (`OnValuableSpawned`, `OnBreak`, `OnAbsorbed` and the others) feed it directly. All
 * state sits in static dictionaries keyed by Unity instance ID or player ID, and the per-level
 * ones are cleared when a level opens or closes. When an object disappears, its last snapshot
 * decides whether it was destroyed or extracted, and every change bumps `Revision`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace BlackBoxReborn.Stats
{
    /// <summary>Estadísticas del nivel en curso y de toda la run, y de dónde salieron.</summary>
    internal static class Tracker
    {
        /// <summary>
        /// Lo que conserva de `physGrabObject.lastPlayerGrabbing`: solo el puntero,
        /// que al desconectarse se queda colgado. Si no grabo nombre ni steamId, no
        /// hay forma de identificar al jugador, así que no me sirve.
        /// </summary>
        private static bool Ready(PlayerAvatar avatar)
        {
            // True only for a live avatar with a non-empty steamID or playerName; `Player`,
            // `Culprits`, `Toucher` and `AddCarry` all filter through this, so an avatar without
            // either never gets stats of its own.
            return avatar && (!string.IsNullOrEmpty(avatar.steamID) || !string.IsNullOrEmpty(avatar.playerName));
        }

        private static string IdOf(PlayerAvatar avatar)
        {
            // Prefers steamID; without one the key is the name with a prefix, e.g. a player "Ana"
            // with no steamID becomes "name:Ana", which keeps name keys apart from steam IDs. It
            // is only called after `Ready`, so at least one of the two is non-empty.
            return string.IsNullOrEmpty(avatar.steamID) ? "name:" + avatar.playerName : avatar.steamID;
        }

        /// <summary>Estadísticas de la run: el contador visible y todos los niveles.</summary>
        public static RunStats Run { get; private set; } = new RunStats();

        /// <summary>
        /// Per-valuable record, keyed by instance ID. Done means it is settled and is skipped from
        /// then on. Original is the original value as counted into ValueSpawned.
        /// </summary>
        private sealed class TrackedValuable
        {
            /// <summary>
            /// The live object; Unity's null check on it becomes false once the object is
            /// destroyed, and Observe uses that to detect that it vanished.
            /// </summary>
            public ValuableObject Obj;
            public int Id;
            public string Name;
            /// <summary>
            /// Surplus items are tracked for attribution but never added to spawned, discovered,
            /// extracted or remaining totals.
            /// </summary>
            public bool Surplus;
            public bool Destroyed;
            public bool Absorbed;
            public bool Done;
            /// <summary>
            /// Value frozen at the moment it entered a container; BoxVanished scales it by the
            /// container's final value.
            /// </summary>
            public float AbsorbedValue;
            public float Original;

            /// <summary>
            /// Player ID to weighted seconds of carrying; Extract splits the hauling credit in
            /// these proportions.
            /// </summary>
            public readonly Dictionary<string, float> Carry = new Dictionary<string, float>();
            /// <summary>
            /// Refreshed by Observe each frame and read once the object is gone, because by then
            /// the object itself can no longer be queried.
            /// </summary>
            public Seen Last;
        }

        /// <summary>
        /// A container that has absorbed valuables; its absorbed items are settled together when it
        /// disappears.
        /// </summary>
        private sealed class TrackedBox
        {
            public ItemValuableBox Box;
            public Seen Last;
            public readonly List<TrackedValuable> Contents = new List<TrackedValuable>();
            /// <summary>
            /// Carry time of the container itself, added to each content's own carry when the
            /// container is extracted.
            /// </summary>
            public readonly Dictionary<string, float> Carry = new Dictionary<string, float>();
        }

        /// <summary>Lo último que vimos a un valioso o a un recipiente.</summary>
        private struct Seen
        {
            public float Value;
            public bool Dead;
            public float Y;
            /// <summary>
            /// Player seen touching it this frame, or null.
            /// </summary>
            public string Toucher;
            /// <summary>
            /// Most recent non-null Toucher; EverTime (set only for valuables) is when it was last
            /// seen, for the window in BreakCulprits.
            /// </summary>
            public string Ever;
            public float EverTime;
        }

        /// <summary>
        /// Cleared whenever a level opens or closes, so instance IDs never carry across levels.
        /// </summary>
        private static readonly Dictionary<int, TrackedValuable> Valuables = new Dictionary<int, TrackedValuable>();
        private static readonly Dictionary<int, TrackedBox> Boxes = new Dictionary<int, TrackedBox>();
        /// <summary>
        /// Last health per player ID, the baseline PollHealth diffs against.
        /// </summary>
        private static readonly Dictionary<string, int> LastHealth = new Dictionary<string, int>();
        /// <summary>
        /// ID to display name; not cleared by level or run changes, so entries created from a bare
        /// ID still get a name.
        /// </summary>
        private static readonly Dictionary<string, string> Names = new Dictionary<string, string>();
        /// <summary>
        /// Display order per player ID; cleared only when a new run starts, so a player keeps the
        /// same position across levels.
        /// </summary>
        private static readonly Dictionary<string, int> Orders = new Dictionary<string, int>();

        /// <summary>
        /// Generator of the open level; null while no level is open.
        /// </summary>
        private static LevelGenerator levelGenerator;
        /// <summary>
        /// Generator seen while outside a level; EnsureLevel refuses to open a level for this same
        /// instance.
        /// </summary>
        private static LevelGenerator staleGenerator;
        private static string saveFile;
        /// <summary>
        /// Whether StartTime has already been moved to the moment generation finished.
        /// </summary>
        private static bool startTimeFixed;
        /// <summary>
        /// Next Time.time at which PollHealth runs; the two fields below throttle the
        /// remaining-value sum and the roster sync the same way.
        /// </summary>
        private static float nextHealthPoll;
        private static float nextRemainingCalc;
        private static float nextRosterSync;

        /// <summary>Se incrementa en cada cambio; el panel repinta si cambia.</summary>
        public static int Revision { get; private set; }

        /// <summary>Nivel en curso, o null si no hay partida cargada.</summary>
        public static LevelStats OpenLevel
        {
            get
            {
                var level = Run.Current;
                // A null Current also yields null.
                return level is { Finished: false } ? level : null;
            }
        }

        /// <summary>
        /// Per-frame driver. It closes the level outside of levels, ensures a level, fixes the
        /// start time once, observes objects, then runs throttled work: roster every 1 s, health
        /// every 0.2 s, remaining value every 0.25 s.
        /// </summary>
        public static void Tick()
        {
            if (!SemiFunc.RunIsLevel())
            {
                // A generator still present after leaving the level is marked stale, so
                // EnsureLevel returns null for it instead of opening a fresh level from it.
                staleGenerator = LevelGenerator.Instance;
                CloseLevel();
                return;
            }

            var level = EnsureLevel();
            if (level == null)
                return;

            // La hora de partida cuenta desde que el generador termina.
            if (!startTimeFixed && levelGenerator && levelGenerator.Generated)
            {
                // StartTime was first set when the level record was created; it is reset once here
                // so SpawnGrace counts from the end of generation.
                level.StartTime = Time.time;
                startTimeFixed = true;
            }

            // deltaTime is the carry time credited to grabbers this frame.
            Observe(level, Time.deltaTime);

            if (Time.time >= nextRosterSync)
            {
                nextRosterSync = Time.time + 1f;
                SyncRoster(level);
            }

            if (Time.time >= nextHealthPoll)
            {
                nextHealthPoll = Time.time + 0.2f;
                PollHealth(level);
            }

            if (Time.time >= nextRemainingCalc)
            {
                nextRemainingCalc = Time.time + 0.25f;
                var remaining = ComputeRemaining();
                // Revision is bumped only on a real change, so the panel does not repaint every
                // 0.25 s.
                if (!Mathf.Approximately(remaining, level.ValueRemaining))
                {
                    level.ValueRemaining = remaining;
                    Revision++;
                }
            }
        }

        /// <summary>Abre el nivel en curso si aún no existe. Los eventos de spawn llegan antes.</summary>
        private static LevelStats EnsureLevel()
        {
            // Returns null without a generator, without a RunManager, or for the stale generator;
            // in those cases callers drop their event.
            var generator = LevelGenerator.Instance;
            if (!generator || !RunManager.instance || generator == staleGenerator)
                return null;

            // Same generator as the open level: reuse it. A closed level resets levelGenerator to
            // null, so it cannot match here.
            if (generator == levelGenerator)
                return OpenLevel;

            // A different generator means a new level, so the previous one is finished first.
            CloseLevel();

            var name = StatsManager.instance ? StatsManager.instance.saveFileCurrent : null;
            var number = RunManager.instance.levelsCompleted + 1;

            // A new run starts when the level number does not advance or the save file changes.
            // For example, after level 3, a levelsCompleted of 0 gives number 1 ≤ 3, so a fresh
            // RunStats is created and display orders are reset.
            if (Run.Current != null && (number <= Run.Current.Number || name != saveFile))
            {
                Run = new RunStats();
                Orders.Clear();
            }

            saveFile = name;
            levelGenerator = generator;
            startTimeFixed = false;
            // Per-level caches are reset before the first valuable of the new level is tracked.
            DestroyCauses.Clear();
            Valuables.Clear();
            Boxes.Clear();
            LastHealth.Clear();

            // levelsCompleted + 1, so the first level is number 1.
            var level = new LevelStats
            {
                Number = number,
                LevelName = LevelName(RunManager.instance.levelCurrent),
                StartTime = Time.time,
            };
            Run.Levels.Add(level);
            // Creates entries for the current players right away, so they are listed even before
            // any event.
            SyncRoster(level);
            Revision++;
            Plugin.Log.LogInfo($"Nivel {level.Number} ({level.LevelName}) empieza");
            return level;
        }

        /// <summary>
        /// Clears levelGenerator even when no level is open, so the next generator always opens a
        /// new level.
        /// </summary>
        private static void CloseLevel()
        {
            var level = OpenLevel;
            levelGenerator = null;
            if (level == null)
                return;

            // Tracked data is dropped, so valuables not yet settled are counted neither as
            // extracted nor as lost; they remain only in the last ValueRemaining.
            level.EndTime = Time.time;
            Valuables.Clear();
            Boxes.Clear();
            LastHealth.Clear();
            Revision++;

            // The balance is extracted + lost + remaining − spawned, printed with its sign. For
            // example, 600 + 150 + 250 − 1000 prints 0, meaning every spawned dollar is accounted
            // for.
            Plugin.Log.LogInfo(
                $"Nivel {level.Number} terminado: extraído {level.ValueExtracted:0} de {level.ValueSpawned:0}, " +
                $"perdido {level.ValueLost:0} ({level.ItemsDestroyed} destruidos), restante {level.ValueRemaining:0}; " +
                $"cuadre {level.ValueExtracted + level.ValueLost + level.ValueRemaining - level.ValueSpawned:+0;-0;0}");
        }

        /// <summary>Registra un valioso recién instanciado; abre el nivel si aún no existe.</summary>
        public static void OnValuableSpawned(ValuableObject valuable)
        {
            // Ignores objects that are not in a valid scene, and events outside a level.
            if (!valuable || !SemiFunc.RunIsLevel() || !valuable.gameObject.scene.IsValid())
                return;

            var level = EnsureLevel();
            if (level == null)
                return;

            // Track is idempotent per instance ID, so a repeated spawn event does not count twice.
            Track(level, valuable);
        }

        public static void OnDiscovered(ValuableObject valuable)
        {
            // An already discovered valuable returns here, so a repeated call cannot count it
            // again.
            if (!valuable || valuable.discovered)
                return;

            var level = OpenLevel;
            // Only valuables registered for this level count, and surplus ones are never counted.
            if (level == null || !Valuables.TryGetValue(valuable.GetInstanceID(), out var item) || item.Surplus)
                return;

            // Counted once per valuable.
            level.ItemsDiscovered++;
            Revision++;
        }

        public static void OnBreak(PhysGrabObjectImpactDetector detector, float valueLost)
        {
            // Breaks of objects without a ValuableObject are ignored.
            var obj = detector ? detector.valuableObject : null;
            if (!obj || !SemiFunc.RunIsLevel())
                return;

            var level = EnsureLevel();
            if (level == null)
                return;

            // Registers the valuable if its spawn was never seen.
            var item = Track(level, obj);
            // A settled or already destroyed valuable cannot lose more value.
            if (item.Done || item.Destroyed)
                return;

            // Si el golpe lo deja por debajo del umbral, se destruye aunque `destroyed` aún no
            // esté puesto.
            var value = obj.dollarValueCurrent;
            // The hit destroys when the remaining value would fall below 15% of the original,
            // never in the tutorial. Example: original 1000, current 200, hit 60 leaves 140 < 150,
            // so it is destroyed and the whole 200 is lost. A hit of 30 leaves 170, so only 30 is
            // lost. Otherwise the loss is capped at the current value.
            var destroyed = value - valueLost < obj.dollarValueOriginal * DestroyThreshold
                            && !SemiFunc.RunIsTutorial();
            var lost = destroyed ? value : Mathf.Min(valueLost, value);
            if (lost <= 0f)
                return;

            // Blame goes to grabbers, then a recent toucher, then a nearby player, else unknown.
            ApplyLoss(level, item, lost, destroyed, BreakCulprits(level, item, detector.physGrabObject));
        }

        /// <summary>La muere por la fuerza antes de que llegue ningún golpe, y sin dueño.</summary>
        public static void OnDestroyedByImpactDetector(PhysGrabObjectImpactDetector detector)
        {
            var obj = detector ? detector.valuableObject : null;
            var level = OpenLevel;
            if (!obj || level == null)
                return;

            // Only valuables tracked in this level count; settled, destroyed or absorbed ones are
            // skipped.
            if (!Valuables.TryGetValue(obj.GetInstanceID(), out var item))
                return;
            if (item.Done || item.Destroyed || item.Absorbed)
                return;

            // The cause is looked up by item ID and the object's height, then passed to the
            // attribution rules.
            var cause = DestroyCauses.Take(item.Id, detector.transform.position.y);
            CausedDestroy(level, item, obj.dollarValueCurrent, cause, Culprits(level, detector.physGrabObject));
        }

        /// <summary>
        /// Destrucción sin golpe: el culpable depende de la causa. La caída al vacío se la
        /// lleva el último en tocarlo; peligros y enemigos cuentan como valor destruido sin
        /// echarle la culpa a nadie.
        /// </summary>
        private static void CausedDestroy(
            LevelStats level, TrackedValuable item, float value, Cause cause, List<PlayerStats> touchers)
        {
            // True when every toucher is the unknown placeholder, which is what Culprits returns
            // when nobody can be identified.
            var unknown = touchers.TrueForAll(p => p.IsUnknown);
            var unknownCulprit = new List<PlayerStats> { Player(level, PlayerStats.UnknownId) };

            Plugin.Log.LogInfo($"{item.Name} (${value:0}) destruido sin golpe: causa={cause.Kind} {cause.Name} " +
                               $"a los {Time.time - level.StartTime:0.0} s");

            switch (cause.Kind)
            {
                // A fall with a known toucher blames the touchers. With nobody, a fall before
                // generation finished or within 30 s of it is treated as never spawned. Example:
                // untouched, falling at 12 s it is removed from the loot; at 45 s it is a loss to
                // unknown.
                case CauseKind.Fall:
                    if (!unknown || (startTimeFixed && Time.time - level.StartTime >= SpawnGrace))
                        ApplyLoss(level, item, value, true, unknown ? unknownCulprit : touchers, feed: FeedKind.Fall);
                    else
                        Unspawn(level, item);
                    break;

                // Same grace rule as falls, but blame always goes to unknown and the hazard's name
                // is shown as who did it.
                case CauseKind.Hazard:
                    if (!unknown || (startTimeFixed && Time.time - level.StartTime >= SpawnGrace))
                        ApplyLoss(level, item, value, true, unknownCulprit, cause.Name);
                    else
                        Unspawn(level, item);
                    break;

                // A destroy from a player's item is charged to that player and shown as "name
                // (cause)"; if the player cannot be identified it goes to unknown.
                case CauseKind.PlayerItem:
                    if (Ready(cause.Player))
                        ApplyLoss(level, item, value, true, new List<PlayerStats> { Player(level, cause.Player) },
                            who: cause.Player!.playerName + " (" + cause.Name + ")");
                    else
                        ApplyLoss(level, item, value, true, unknownCulprit, cause.Name);
                    break;

                // Enemy destroys are never charged to a player.
                case CauseKind.Enemy:
                    ApplyLoss(level, item, value, true, unknownCulprit, cause.Name);
                    break;

                // Any other kind blames the touchers passed in.
                default:
                    ApplyLoss(level, item, value, true, touchers);
                    break;
            }
        }

        /// <summary>
        /// Reverses Track's counting for an item lost during generation. Done is set first so it is
        /// never settled again, and surplus items were never counted, so nothing is subtracted for
        /// them.
        /// </summary>
        private static void Unspawn(LevelStats level, TrackedValuable item)
        {
            item.Done = true;
            if (item.Surplus)
                return;

            level.ValueSpawned -= item.Original;
            level.ItemsSpawned--;
            // Discovery is only subtracted if the object still exists and was discovered.
            if (item.Obj && item.Obj.discovered)
                level.ItemsDiscovered--;
            Revision++;
            Plugin.Log.LogInfo($"{item.Name} se perdió al generarse el nivel: se descuenta del botín");
        }

        /// <summary>El jugador mete un objeto valioso en el recipiente y se contabiliza lo que metió.</summary>
        public static void OnAbsorbed(ItemValuableBox box, PhysGrabObject target)
        {
            // Only tracked, unsettled, not yet absorbed valuables are moved into a container.
            if (OpenLevel == null || !box || !target)
                return;

            var obj = target.GetComponent<ValuableObject>();
            if (!obj || !Valuables.TryGetValue(obj.GetInstanceID(), out var item))
                return;
            if (item.Done || item.Absorbed)
                return;

            // From now on Observe and ComputeRemaining skip the item, and the container's
            // CurrentValue stands in for it.
            item.Absorbed = true;
            item.AbsorbedValue = obj.dollarValueCurrent;

            // El valor pasa al recipiente: el reparto se hace contra `CurrentValue`
            // cuando el recipiente desaparece.
            var id = box.GetInstanceID();
            // A container is registered on its first absorption; containers that never absorbed
            // anything are not tracked.
            if (!Boxes.TryGetValue(id, out var b))
            {
                b = new TrackedBox { Box = box };
                Boxes[id] = b;
            }
            b.Contents.Add(item);
            Revision++;
        }

        /// <summary>El valioso desparece de la partida: se hizo pedazos o lo extrajeron.</summary>
        private static void Vanished(LevelStats level, TrackedValuable item)
        {
            // Called by Observe once the object is gone while its level is still loaded. The last
            // snapshot decides: dead means destroyed, with the cause taken at its last height and
            // blame on its last toucher; otherwise its last value is credited as extracted.
            item.Done = true;
            if (item.Destroyed || item.Absorbed)
                return;

            if (item.Last.Dead)
                CausedDestroy(level, item, item.Last.Value, DestroyCauses.Take(item.Id, item.Last.Y),
                    Culprits(level, item.Last.Toucher));
            else
                Extract(level, item, item.Last.Value, item.Carry, item.Last.Ever);
        }

        /// <summary>
        /// Splits the container's last value back over its contents, clamped to 0–1. Example: 300
        /// and 100 absorbed, container worth 320 at the end gives a ratio of 0.8, so 240 and 80. A
        /// container worth 500 still gives a ratio of 1. With nothing absorbed the ratio is 1.
        /// </summary>
        private static void BoxVanished(LevelStats level, TrackedBox box)
        {
            var total = box.Contents.Sum(t => t.AbsorbedValue);
            var ratio = total > 0f ? Mathf.Clamp01(box.Last.Value / total) : 1f;

            foreach (var item in box.Contents)
            {
                var value = item.AbsorbedValue * ratio;

                // A dead container counts every content as destroyed, charged to its last toucher.
                if (box.Last.Dead)
                {
                    item.Absorbed = false;
                    ApplyLoss(level, item, value, true, Culprits(level, box.Last.Toucher));
                }
                else
                {
                    // A copy, so the item's own Carry is untouched; the container's carry seconds
                    // are added per player to what the item had before absorption.
                    var carry = new Dictionary<string, float>(item.Carry);
                    foreach (var kv in box.Carry)
                    {
                        carry.TryGetValue(kv.Key, out var seconds);
                        carry[kv.Key] = seconds + kv.Value;
                    }

                    // The container's last non-null toucher is the fallback if nobody has carry
                    // time.
                    Extract(level, item, value, carry, box.Last.Ever);
                }
            }
        }

        /// <summary>
        /// Counts the death for the player and the level, then tries to name the enemy by index;
        /// any failure leaves the enemy null and the death line is still added.
        /// </summary>
        public static void OnPlayerDeath(PlayerAvatar avatar, int enemyIndex)
        {
            var level = OpenLevel;
            if (level == null || !avatar)
                return;

            var player = Player(level, avatar);
            player.Deaths++;
            level.Deaths++;

            string? enemy = null;
            try
            {
                var found = SemiFunc.EnemyGetFromIndex(enemyIndex);
                if (found)
                    enemy = EnemyName(found);
            }
            catch (Exception)
            {
                // Basta con saber que murió.
            }

            AddFeed(level, FeedKind.Death, player.Name, enemy, 0f);
        }

        /// <summary>
        /// Returns the existing record unchanged if present. New items whose name contains
        /// "surplus" (any case) are flagged Surplus; only non-surplus ones add to spawned and
        /// discovered totals.
        /// </summary>
        private static TrackedValuable Track(LevelStats level, ValuableObject valuable)
        {
            var id = valuable.GetInstanceID();
            if (Valuables.TryGetValue(id, out var existing))
                return existing;

            var tracked = new TrackedValuable
            {
                Obj = valuable,
                Id = id,
                Name = ValuableName(valuable),
                Surplus = valuable.name.IndexOf("surplus", StringComparison.OrdinalIgnoreCase) >= 0,
                Original = valuable.dollarValueOriginal,
            };
            // Seeds the snapshot so TrackValueChanges has a baseline on its first frame.
            tracked.Last.Value = valuable.dollarValueCurrent;
            Valuables[id] = tracked;

            if (!tracked.Surplus)
            {
                level.ValueSpawned += valuable.dollarValueOriginal;
                level.ItemsSpawned++;
                if (valuable.discovered)
                    level.ItemsDiscovered++;
            }

            Revision++;
            return tracked;
        }

        /// <summary>
        /// Records a loss. It returns early only when nothing is lost and nothing is destroyed, so
        /// a destroy worth 0 is still counted. The loss is split evenly: 90 lost with three
        /// culprits gives 30 each. Every culprit gets a hit, and the level gets one hit per call.
        /// </summary>
        private static void ApplyLoss(
            LevelStats level, TrackedValuable item, float lost, bool destroyed,
            List<PlayerStats> culprits, string? who = null, FeedKind? feed = null)
        {
            if (lost <= 0f && !destroyed)
                return;

            level.ValueLost += lost;
            level.Hits++;

            if (destroyed)
            {
                item.Destroyed = true;
                level.ItemsDestroyed++;
            }

            // Culprit lists from the helpers always have at least one entry, the unknown player if
            // nobody else.
            var share = lost / culprits.Count;
            var names = new List<string>();
            foreach (var player in culprits)
            {
                names.Add(player.IsUnknown ? Loc.T("unknown") : player.Name);

                player.ValueBroken += share;
                player.Hits++;
                if (destroyed)
                    player.ItemsDestroyed++;

                // Per-player record per item ID, accumulating across hits; Destroyed stays true
                // once set.
                if (!player.Items.TryGetValue(item.Id, out var record))
                {
                    record = new ItemDamage { ItemName = item.Name };
                    player.Items[item.Id] = record;
                }
                record.ValueLost += share;
                record.Destroyed |= destroyed;
            }

            // An explicit feed kind and who text override the defaults; otherwise the names are
            // joined, e.g. "Ana + Luis".
            AddFeed(level, feed ?? (destroyed ? FeedKind.Destroy : FeedKind.Break),
                who ?? string.Join(" + ", names), item.Name, lost);
        }

        /// <summary>
        /// Credits an extraction; surplus items and zero or negative values are ignored.
        /// </summary>
        private static void Extract(
            LevelStats level, TrackedValuable item, float value, Dictionary<string, float> carry, string? lastToucher)
        {
            if (item.Surplus || value <= 0f)
                return;

            level.ValueExtracted += value;
            level.ItemsExtracted++;

            // Split by carry share. Example: value 200 with Ana 6 s and Luis 2 s gives Ana 150 and
            // 0.75 items, Luis 50 and 0.25 items, so ItemsHauled is fractional.
            var total = carry.Values.Sum();
            if (total <= 0f)
            {
                // Sin acarreadores contabilizados: se le da el valor todo a quien lo tocó el último.
                var player = Player(level, lastToucher ?? PlayerStats.UnknownId);
                // Nobody carried it in a tracked way: the last toucher, or unknown, gets the whole
                // value and one item.
                player.ValueHauled += value;
                player.ItemsHauled += 1f;
            }
            else
            {
                foreach (var kv in carry)
                {
                    var player = Player(level, kv.Key);
                    var share = kv.Value / total;
                    player.ValueHauled += value * share;
                    player.ItemsHauled += share;
                }
            }

            AddFeed(level, FeedKind.Extract, null, item.Name, value);
        }

        // Las extracciones seguidas (menos de 3 s entre ellas) se funden en una línea con el
        // total en lugar de tapar el resto del registro.
        private static void AddFeed(LevelStats level, FeedKind kind, string? who, string? what, float value)
        {
            // Extractions merge into the previous extraction line when it was updated less than 3
            // s ago. Its time is refreshed, so extractions at 10, 12 and 14.5 s become one line
            // with Count 3. Other kinds always add a line.
            var last = level.Feed.Count > 0 ? level.Feed[level.Feed.Count - 1] : null;
            if (kind == FeedKind.Extract && last is { Kind: FeedKind.Extract } && Time.time - last.Time < 3f)
            {
                last.Count++;
                last.Value += value;
                last.Time = Time.time;
            }
            else
            {
                // After adding, the oldest line is dropped once there are more than FeedSize (8).
                level.Feed.Add(new FeedEvent { Kind = kind, Who = who, What = what, Value = value, Count = 1, Time = Time.time });
                // Only the newest FeedSize lines are kept.
                if (level.Feed.Count > FeedSize)
                    level.Feed.RemoveAt(0);
            }

            Revision++;
        }

        /// <summary>
        /// Culpables de un golpe: todos los que lo están agarrando. Se cae al último activo si
        /// acaba de soltarlo, así no se desperdicia el daño de un golpe que lo suelta.
        /// </summary>
        private static List<PlayerStats> Culprits(LevelStats level, PhysGrabObject? physGrabObject)
        {
            // Distinct identifiable grabbers, else the last grabber if identifiable, else the
            // unknown player; never empty.
            var culprits = new List<PlayerStats>();

            if (physGrabObject)
            {
                foreach (var grabber in physGrabObject.playerGrabbing)
                {
                    if (grabber && Ready(grabber.playerAvatar))
                    {
                        var p = Player(level, grabber.playerAvatar);
                        if (!culprits.Contains(p))
                            culprits.Add(p);
                    }
                }

                if (culprits.Count == 0 && Ready(physGrabObject.lastPlayerGrabbing))
                    culprits.Add(Player(level, physGrabObject.lastPlayerGrabbing));
            }

            if (culprits.Count == 0)
                culprits.Add(Player(level, PlayerStats.UnknownId));

            return culprits;
        }

        /// <summary>
        /// Used for hits. It only searches further when Culprits found nobody identifiable.
        /// </summary>
        private static List<PlayerStats> BreakCulprits(LevelStats level, TrackedValuable item, PhysGrabObject physGrabObject)
        {
            var culprits = Culprits(level, physGrabObject);
            if (!culprits.TrueForAll(p => p.IsUnknown))
                return culprits;

            // No lo tenía agarrado nadie: puede recaérsele encima, o estarlo arrojando, y el
            // golpe llega después de soltarlo. Si no hay nadie cerca, pasó solo (caída, tajo).
            if (item.Last.Ever != null && Time.time - item.Last.EverTime < RecentTouchSeconds)
                return Culprits(level, item.Last.Ever);

            // Falls back to the nearest living, identifiable player strictly within
            // ContactDistance (1.5 m). Distance is measured from the object's centre to a point 1
            // m above the player's position.
            if (physGrabObject && GameDirector.instance)
            {
                PlayerAvatar? near = null;
                var best = ContactDistance;
                foreach (var p in GameDirector.instance.PlayerList)
                {
                    if (!Ready(p) || p.deadSet)
                        continue;
                    var d = Vector3.Distance(physGrabObject.centerPoint, p.transform.position + Vector3.up);
                    if (d < best)
                    {
                        best = d;
                        near = p;
                    }
                }
                if (near)
                    return new List<PlayerStats> { Player(level, near) };
            }

            // Still nobody: the context is logged and the unknown culprit is returned.
            Plugin.Log.LogInfo(
                $"Golpe sin culpable: {item.Name} agarrado={(physGrabObject ? physGrabObject.playerGrabbing.Count : -1)} " +
                $"último={item.Last.Ever ?? "-"} hace {(item.Last.Ever != null ? Time.time - item.Last.EverTime : -1f):0.0} s " +
                $"carrito={(physGrabObject && physGrabObject.impactDetector && physGrabObject.impactDetector.inCart)}");
            return culprits;
        }

        private static List<PlayerStats> Culprits(LevelStats level, string? id)
        {
            // A single culprit from a stored ID; a null ID becomes the unknown player.
            return new List<PlayerStats> { Player(level, id ?? PlayerStats.UnknownId) };
        }

        /// <summary>El jugador al que ve tocarlo: quien lo agarra o el último que lo agarró.</summary>
        private static string? Toucher(PhysGrabObject physGrabObject)
        {
            // Returns the first identifiable grabber, else the last grabber if identifiable, else
            // null; each hit also records the display name.
            foreach (var grabber in physGrabObject.playerGrabbing)
            {
                if (grabber && Ready(grabber.playerAvatar))
                    return Remember(grabber.playerAvatar);
            }

            return Ready(physGrabObject.lastPlayerGrabbing) ? Remember(physGrabObject.lastPlayerGrabbing) : null;
        }

        /// <summary>
        /// Caches the name under its ID so Player(level, id) can name entries created later from
        /// the ID alone.
        /// </summary>
        private static string Remember(PlayerAvatar avatar)
        {
            var id = IdOf(avatar);
            if (!string.IsNullOrEmpty(avatar.playerName))
                Names[id] = avatar.playerName!;
            return id;
        }

        private static void Observe(LevelStats level, float dt)
        {
            // True while the open level's generator is still the current one; a missing object
            // then really vanished in play rather than with the level unloading.
            var spawning = levelGenerator && levelGenerator == LevelGenerator.Instance;

            foreach (var item in Valuables.Values)
            {
                if (item.Done || item.Absorbed)
                    continue;

                if (!item.Obj)
                {
                    // With the level still loaded, a missing object is settled as destroyed or
                    // extracted; otherwise it is just marked Done without counting anything.
                    if (spawning)
                        Vanished(level, item);
                    else
                        item.Done = true;
                    continue;
                }

                var pgo = item.Obj.physGrabObject;
                if (!pgo)
                    continue;

                // Must run before Last.Value is overwritten, since it compares against the
                // previous frame's value.
                TrackValueChanges(level, item);

                item.Last.Value = item.Obj.dollarValueCurrent;
                item.Last.Dead = pgo.dead;
                item.Last.Y = pgo.transform.position.y;
                item.Last.Toucher = Toucher(pgo);
                // Ever and EverTime keep the last non-null toucher, which BreakCulprits accepts
                // for 10 s.
                if (item.Last.Toucher != null)
                {
                    item.Last.Ever = item.Last.Toucher;
                    item.Last.EverTime = Time.time;
                }

                AddCarry(item.Carry, pgo, dt);
            }

            // Vanished containers are removed after the loop, because a Dictionary cannot be
            // changed while it is being enumerated.
            List<int>? gone = null;
            foreach (var kv in Boxes)
            {
                var box = kv.Value;
                if (!box.Box)
                {
                    // Same rule as for valuables: only settled while the level is loaded, but
                    // always removed.
                    if (spawning)
                        BoxVanished(level, box);
                    (gone ??= new List<int>()).Add(kv.Key);
                    continue;
                }

                var pgo = box.Box.GetComponent<PhysGrabObject>();
                if (!pgo)
                    continue;

                box.Last.Value = box.Box.CurrentValue;
                box.Last.Dead = pgo.dead;
                box.Last.Toucher = Toucher(pgo);
                // Keeps the last non-null toucher; containers store no touch time.
                box.Last.Ever = box.Last.Toucher ?? box.Last.Ever;

                AddCarry(box.Carry, pgo, dt);
            }

            if (gone != null)
                foreach (var id in gone)
                    Boxes.Remove(id);
        }

        /// <summary>Suma al botín el valor que un valioso gana después de registrarse.</summary>
        private static void TrackValueChanges(LevelStats level, TrackedValuable item)
        {
            // Value that appears after registration is added to the loot. A raised original (e.g.
            // 500 → 800) adds 300 and updates Original. Otherwise, a current value more than 0.5
            // above last frame adds the rise. Surplus items never add, and the 0.5 margin ignores
            // tiny float changes.
            var original = item.Obj.dollarValueOriginal;
            var value = item.Obj.dollarValueCurrent;

            if (original > item.Original + 0.5f)
            {
                if (!item.Surplus)
                    level.ValueSpawned += original - item.Original;
                item.Original = original;
                Revision++;
            }
            else if (value > item.Last.Value + 0.5f && !item.Surplus)
            {
                level.ValueSpawned += value - item.Last.Value;
                Revision++;
            }
        }

        /// <summary>
        /// Splits dt evenly among grabbers. Example: dt 0.02 with two grabbers gives 0.01 each.
        /// With no grabbers but riding in a cart, the cart's grabbers share at half weight: 0.02 ×
        /// 0.5 = 0.01 for a single pusher. Grabbers that cannot be identified get nothing.
        /// </summary>
        private static void AddCarry(Dictionary<string, float> carry, PhysGrabObject physGrabObject, float dt)
        {
            if (dt <= 0f)
                return;

            var grabbers = physGrabObject.playerGrabbing;
            var credit = 1f;

            if (grabbers.Count == 0)
            {
                var detector = physGrabObject.impactDetector;
                if (!detector || !detector.inCart || !detector.currentCart)
                    return;

                var cart = detector.currentCart.physGrabObject;
                if (!cart)
                    return;

                grabbers = cart.playerGrabbing;
                credit = CartCarryWeight;
            }

            if (grabbers.Count == 0)
                return;

            var each = dt * credit / grabbers.Count;
            foreach (var grabber in grabbers)
            {
                if (!grabber || !Ready(grabber.playerAvatar))
                    continue;

                var id = IdOf(grabber.playerAvatar);
                carry.TryGetValue(id, out var seconds);
                carry[id] = seconds + each;
            }
        }

        /// <summary>
        /// Only drops add to DamageTaken, e.g. 100 → 70 adds 30. Rises just move the baseline, and
        /// a player's first sighting only records it.
        /// </summary>
        private static void PollHealth(LevelStats level)
        {
            if (!GameDirector.instance)
                return;

            foreach (var avatar in GameDirector.instance.PlayerList)
            {
                if (!Ready(avatar) || !avatar.playerHealth)
                    continue;

                var id = IdOf(avatar);
                var health = avatar.playerHealth.health;
                if (LastHealth.TryGetValue(id, out var before) && health < before)
                {
                    Player(level, avatar).DamageTaken += before - health;
                    Revision++;
                }
                LastHealth[id] = health;
            }
        }

        /// <summary>
        /// Creates an entry for every identifiable player so each appears in the level even without
        /// events.
        /// </summary>
        private static void SyncRoster(LevelStats level)
        {
            if (!GameDirector.instance)
                return;

            foreach (var avatar in GameDirector.instance.PlayerList)
            {
                if (Ready(avatar))
                    Player(level, avatar);
            }
        }

        /// <summary>
        /// Current value of live, unsettled, non-surplus valuables, plus each live container's
        /// current value, which stands in for its absorbed contents.
        /// </summary>
        private static float ComputeRemaining()
        {
            var sum = 0f;
            foreach (var item in Valuables.Values)
            {
                if (item.Done || item.Absorbed || item.Surplus || !item.Obj)
                    continue;
                sum += item.Obj.dollarValueCurrent;
            }

            foreach (var box in Boxes.Values)
            {
                if (box.Box)
                    sum += box.Box.CurrentValue;
            }

            return sum;
        }

        /// <summary>Fracción del valor original por debajo de la cual un golpe lo destruye.</summary>
        private const float DestroyThreshold = 0.15f;

        /// <summary>Máximo de líneas del registro de eventos.</summary>
        private const int FeedSize = 8;

        /// <summary>Segundos tras el arranque en que una pérdida sin culpable se descuenta del botín.</summary>
        private const float SpawnGrace = 30f;

        /// <summary>Ventana para creerse un impacto pese a no tenerlo agarrado nadie.</summary>
        private const float RecentTouchSeconds = 10f;

        /// <summary>Distancia a la que un jugador puede haberle pegado algo sin tenerlo agarrado.</summary>
        private const float ContactDistance = 1.5f;

        /// <summary>Peso del acarreo para quien empuja el carrito en que va.</summary>
        private const float CartCarryWeight = 0.5f;

        /// <summary>
        /// Prefers the name on the rigidbody's parent, then the direct parent, then the object's
        /// own name.
        /// </summary>
        internal static string EnemyName(Enemy enemy)
        {
            if (enemy.HasRigidbody && enemy.Rigidbody && enemy.Rigidbody.enemyParent)
                return enemy.Rigidbody.enemyParent.enemyName;
            if (enemy.EnemyParent)
                return enemy.EnemyParent.enemyName;
            return enemy.name;
        }

        /// <summary>Nombre legible de un valioso.</summary>
        internal static string ValuableName(ValuableObject valuable)
        {
            // Strips "(Clone)" and "Valuable" from the object name.
            var name = valuable.name.Replace("(Clone)", "").Replace("Valuable", "").Trim();

            // Los orbes de los enemigos se muestran como «Orbe N».
            if (name.StartsWith("Enemy", StringComparison.OrdinalIgnoreCase))
            {
                // Enemy orbs keep only the text after the last dash, so a name ending in "-2"
                // shows as "Orb 2", or "Orbe 2" in Spanish. Without a dash the number is empty.
                var dash = name.LastIndexOf('-');
                var number = dash >= 0 ? name.Substring(dash + 1).Trim() : "";
                return (Loc.Spanish ? "Orbe " : "Orb ") + number;
            }

            return name;
        }

        private static string LevelName(Level level)
        {
            // "?" with no level; the narrative name is preferred, otherwise the object name
            // without its "Level - " prefix.
            if (!level)
                return "?";
            if (!string.IsNullOrEmpty(level.NarrativeName))
                return level.NarrativeName!;
            return level.name.Replace("Level - ", "").Trim();
        }

        private static PlayerStats Player(LevelStats level, PlayerAvatar avatar)
        {
            // Avatars that cannot be identified all share the unknown entry.
            if (!Ready(avatar))
                return Player(level, PlayerStats.UnknownId);

            var id = IdOf(avatar);
            var name = string.IsNullOrEmpty(avatar.playerName) ? "?" : avatar.playerName!;
            // The name is refreshed on every call, so a renamed player shows the new name in Names
            // and in this level's entry.
            Names[id] = name;

            var player = Player(level, id);
            player.Name = name;
            return player;
        }

        private static PlayerStats Player(LevelStats level, string id)
        {
            // One entry per ID per level; later calls return the same object.
            if (level.Players.TryGetValue(id, out var player))
                return player;

            if (!Orders.TryGetValue(id, out var order))
            {
                // The unknown player always gets 99. Others get the number of known IDs already
                // ordered, so 0, 1, 2… in first-seen order over the run.
                order = id == PlayerStats.UnknownId ? 99 : Orders.Count(o => o.Key != PlayerStats.UnknownId);
                Orders[id] = order;
            }

            // The unknown entry has a null Name and is shown via the localized "unknown"; an ID
            // with no remembered name gets "?".
            player = new PlayerStats
            {
                Id = id,
                Name = id == PlayerStats.UnknownId ? null : (Names.TryGetValue(id, out var n) ? n : "?"),
                Order = order,
            };
            level.Players[id] = player;
            return player;
        }
    }
}
