using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Animation;
using Spine.Unity;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.VFX;
using Wind;

namespace Example
{
    /// <summary>
    /// The level scenes that Unity would load from its editor files, and the builders they are made of,
    /// which tests also call to make single actors. Ground tops lie at y = 0; x grows to the right.
    /// </summary>
    internal static class LevelScenes
    {
        /// <summary>
        /// Level 1: walking right from the start passes grass, a target, loot, more grass with a wind test
        /// object, shuriken pickups of 3 and 1 and reaches the destination. Left of the start lie a ceiling,
        /// spikes (the kill zone), two guards on a ledge, a slope up to a plateau with the archer and the
        /// musketeer, and a wall.
        /// </summary>
        internal static void BuildLevel1()
        {
            Ground(-50f, 60f);
            Box("Wall", new Vector2(-49f, 7f), new Vector2(2f, 14f));
            Box("Plateau", new Vector2(-41f, 1.82f), new Vector2(14f, 3.64f));
            Slope(new Vector2(-34f, 3.64f), new Vector2(-23f, -0.36f));
            Box("Ceiling", new Vector2(-6.5f, 3.7f), new Vector2(5f, 1f));
            KillZone(new Vector2(-12f, 0.25f), new Vector2(1f, 0.5f));
            Box("Ledge", new Vector2(-19.5f, 0.5f), new Vector2(7f, 1f));

            var player = Player(new Vector3(0f, 1f, 0f));
            MainCamera(player.transform);
            Parallax("Far hills", new Vector3(0f, 5f, 20f), 0.8f, false);
            Parallax("Near trees", new Vector3(0f, 2f, 10f), 0.4f, true);

            var guard = Guard(new Vector3(-20f, 2f, 0f), 2f, 2f);
            Guard(new Vector3(-17.5f, 2f, 0f), 1f, 1f);
            Archer(new Vector3(-40f, 4.64f, 0f), true);
            Musketeer(new Vector3(-44f, 4.64f, 0f), true, true);

            Host.Add<WindManager>(new GameObject("Wind manager"));
            Grass(new Vector2(4f, 0.5f), new Vector2(3f, 1f));
            Target(new Vector3(8f, 1f, 0f));
            Loot(new Vector3(12f, 1f, 0f));
            Grass(new Vector2(16f, 0.5f), new Vector2(4f, 1f));
            WindTester(new Vector3(14.5f, 0.6f, 0f), new Vector3(17.5f, 0.6f, 0f));
            Shurikens(new Vector3(24f, 1f, 0f), 3);
            Shurikens(new Vector3(28f, 1f, 0f), 1);
            Loot(new Vector3(-6.5f, 4.7f, 0f));
            var destination = Zone("Destination", new Vector2(36f, 2f), new Vector2(4f, 4f));

            var objectives = Objectives(Assets.Level1);
            Host.Add<AddCheatText>(objectives.transform.parent.gameObject);
            Objective<ObjectiveReachTheDestination>(objectives, true, ("destination", destination));
            Objective<ObjectiveKillAllEnemies>(objectives, false, ("objectiveName", "Kill all enemies"));
            Objective<ObjectiveKillNumberOfEnemies>(objectives, false, ("objectiveName", "Kill enemies"), ("_enemyCount", 2));
            Objective<ObjectiveKillAllMarkedEnemies>(objectives, false, ("objectiveName", "Kill all marked <sprite name=\"Icon_Skull\"> enemies"),
                ("_enemiesToKill", new List<EnemyBase> { guard.GetComponent<EnemyGuard>(), null, guard.GetComponent<EnemyGuard>() }),
                ("_markPrefab", Sprited(Host.Prefab("Skull mark"), "Icon_Skull")));
            Objective<ObjectiveStealAllItems>(objectives, false, ("objectiveName", "Steal all items"));
            Objective<ObjectiveBlockAttacks>(objectives, false, ("objectiveName", "Parry attacks"), ("_blockCount", 2));
        }

        /// <summary>
        /// Level 2: two loot items on flat ground, a long slope down at about 37 degrees, the destination at
        /// its foot and a musketeer beyond it whose shots can only be dodged. Dashing through a shot is
        /// mandatory too, so the destination can be entered and left before the level is won.
        /// </summary>
        internal static void BuildLevel2()
        {
            Ground(-10f, 24f);
            Slope(new Vector2(24f, 0f), new Vector2(36f, -9f));
            Ground(36f, 64f, -9f);
            var player = Player(new Vector3(0f, 1f, 0f));
            MainCamera(player.transform);
            Loot(new Vector3(6f, 1f, 0f));
            Loot(new Vector3(10f, 1f, 0f));
            var destination = Zone("Destination", new Vector2(44f, -7f), new Vector2(4f, 4f));
            Musketeer(new Vector3(56f, -8f, 0f), false, false);

            var objectives = Objectives(Assets.Level2);
            Objective<ObjectiveReachTheDestination>(objectives, true, ("destination", destination));
            Objective<ObjectiveStealNumberOfItems>(objectives, false, ("objectiveName", "Steal items"), ("_itemCount", 1));
            Objective<ObjectiveDodgeAttacks>(objectives, true, ("objectiveName", "Dash through musket shots"), ("_dodgeCount", 1));
        }

        /// <summary>
        /// A solid box on a layer (Platforms by default), turned by angle degrees about z.
        /// </summary>
        internal static GameObject Box(string name, Vector2 center, Vector2 size, float angle = 0f, int layer = Assets.PlatformsLayer)
        {
            var go = new GameObject(name) { layer = layer };
            go.transform.position = center;
            go.transform.rotation = Quaternion.Euler(0f, 0f, angle);
            Host.Add<BoxCollider2D>(go, ("size", size));
            return Sprited(go, name);
        }

        /// <summary>
        /// Ground 2 units thick from left to right, its top at the given height.
        /// </summary>
        internal static GameObject Ground(float left, float right, float top = 0f) =>
            Box("Ground", new Vector2((left + right) / 2f, top - 1f), new Vector2(right - left, 2f));

        /// <summary>
        /// A turned box, 2 units thick, whose top surface runs from one point to the other.
        /// </summary>
        internal static GameObject Slope(Vector2 from, Vector2 to)
        {
            var along = to - from;
            var up = new Vector2(-along.normalized.y, along.normalized.x);
            return Box("Slope", (from + to) / 2f - up, new Vector2(along.magnitude, 2f), Mathf.Atan2(along.y, along.x) * Mathf.Rad2Deg);
        }

        /// <summary>
        /// Solid spikes on layer 17: touching them kills the player.
        /// </summary>
        internal static GameObject KillZone(Vector2 center, Vector2 size) => Box("Spikes", center, size, 0f, Assets.KillZoneLayer);

        /// <summary>
        /// The player: a 1x2 capsule centred on at, with movement, combat, health, montages and wind.
        /// </summary>
        internal static GameObject Player(Vector3 at)
        {
            var player = new GameObject("Player") { tag = "Player", layer = Assets.PlayerLayer };
            player.transform.position = at;
            var visuals = Host.Child(player, "Visuals");
            var sprite = Host.Add<SpriteRenderer>(visuals, ("sprite", Assets.Sprite("Ninja")));
            var attackPoint = Host.Child(player, "Attack point");
            attackPoint.transform.localPosition = new Vector3(0.8f, 0.2f, 0f);
            var throwPoint = Host.Child(player, "Throw point");
            throwPoint.transform.SetLocalPositionAndRotation(new Vector3(0.8f, 0.5f, 0f), Quaternion.Euler(0f, 180f, 0f));
            var aim = Host.Child(player, "Aim arrow");
            aim.transform.localPosition = new Vector3(0f, 0.5f, 0f);
            var aimSprite = Host.Add<SpriteRenderer>(aim, ("sprite", Assets.Sprite("Aim arrow")));
            var feet = Host.Child(player, "Footsteps");
            var source = Host.Add<AudioSource>(feet);
            source.outputAudioMixerGroup = Assets.Sfx;
            var steps = Host.Add<PseudoRandomAudioPlayer>(feet, ("_audioSource", source), ("_audioClips", Assets.Clips("Step 1", "Step 2", "Step 3")),
                ("_minPitch", 0.9f), ("_maxPitch", 1.1f), ("_minVolume", 0.8f));

            Host.Add<Rigidbody2D>(player);
            var capsule = Host.Add<CapsuleCollider2D>(player, ("capsuleSize", new Vector2(1f, 2f)));
            var run = new AnimationClip("Run", 0.6f, true, (0.1f, "OnFootstep"), (0.4f, "OnFootstep"));
            var reset = new AnimationClip("Reset", 0.1f, false);
            AnimationClip Swing(string name) =>
                new(name, 0.4f, false, (0.08f, "OnAnimationAttackStart"), (0.16f, "OnAnimationAttackPeak"), (0.28f, "OnAnimationAttackEnd"));
            AnimationClip attack = Swing("Attack"), attackAir = Swing("Attack air"), block = new("Block", 0.5f, false),
                toss = new("Throw", 0.3f, false), tossAir = new("Throw air", 0.3f, false);
            Host.Add<Animator>(player).Setup(new[] { AnimationSystem.BaseLayerName, AnimationSystem.MontageLayerName },
                run, reset, attack, attackAir, block, toss, tossAir);
            player.GetComponent<Animator>().Bind("isMoving", run);
            Host.Add<PlayerHealthSystem>(player, ("_maxHealth", 5), ("sfxMixerGroup", Assets.Sfx), ("onHitSounds", Assets.Clips("Player hurt")),
                ("onDeathSounds", Assets.Clips("Player death")), ("_blockImpactSounds", Assets.Clips("Block impact")));
            Host.Add<AnimationSystem>(player, ("resetState", reset));
            var movement = Host.Add<PlayerMovementController>(player, ("moveAction", Assets.Action("Move")), ("jumpAction", Assets.Action("Jump")),
                ("dashAction", Assets.Action("Dash")), ("playerSprite", sprite), ("playerCollider", capsule), ("_visualsRoot", visuals.transform),
                ("physicsRoot", player.transform), ("slideVisualOffset", new AnimationCurve((0f, 0f, 0f, 0f), (45f, 0.4f, 0f, 0f))),
                ("footstepSoundPlayer", steps), ("_sfxMixerGroup", Assets.Sfx), ("_dashSound", Assets.Clip("Dash")),
                ("_jumpSound", Assets.Clip("Jump")), ("_wallSlideSound", Assets.Clip("Wall slide")), ("dashReadyColor", Color.white),
                ("dashChargingColor", new Color(0.6f, 0.6f, 1f, 1f)), ("slidingColor", new Color(1f, 0.8f, 0.4f, 1f)));
            Host.Add<PlayerCombatController>(player, ("_onHitInvincibilityDuration", 1.5f), ("_spriteForInvincibilityAlpha", sprite),
                ("_invincibilityAlphaRatio", 0.3f), ("_blinkingCooldown", 0.1f), ("_enemyLayer", Assets.Mask("Enemy")), ("_sfxMixerGroup", Assets.Sfx),
                ("_attackMontage", Montage("Attack montage", 1, (attack, Grounded(true)), (attackAir, null))),
                ("_blockMontage", Montage("Block montage", 1, (block, null))),
                ("shurikenThrowMontage", Montage("Throw montage", 0, (toss, Grounded(true)), (tossAir, Grounded(false)))),
                ("_attackAction", Assets.Action("Attack")), ("_attackPoint", attackPoint.transform), ("_attackRadius", 0.9f),
                ("_globalAttackCooldown", 0.3f), ("_attackCooldown", 0.5f), ("AttackSounds", Assets.Clips("Swing 1", "Swing 2")),
                ("_shurikenAction", Assets.Action("Throw")), ("_shurikenPrefab", ShurikenPrefab()), ("_shurikenPoint", throwPoint.transform),
                ("_shurikenGlobalCooldown", 0.3f), ("_shurikenAmount", 3), ("_shurikenMaxAngle", 75), ("shurikenThrowSounds", Assets.Clips("Throw")),
                ("_shurikenAimAction", Assets.Action("Aim")), ("_shurikenAimDelay", 0.5f), ("_shurikenAimVisual", aimSprite),
                ("_shurikenAimFadeOutAlpha", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f)), ("_toggleFlickStickAction", Assets.Action("ToggleFlick")),
                ("_blockAction", Assets.Action("Block")), ("_blockDuration", 0.6f), ("_globalBlockCooldown", 0.2f), ("_blockCooldown", 1f));
            Host.Add<PlayerWindInfluence>(player, ("playerMovementController", movement), ("influenceCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f)));
            return player;
        }

        /// <summary>
        /// The main camera, following the parent at an offset, with a child that follows the mouse and
        /// pushes wind (MouseWindInfluence moves its own object, so it cannot sit on the camera itself).
        /// </summary>
        internal static GameObject MainCamera(Transform parent)
        {
            var go = parent != null ? Host.Child(parent.gameObject, "Main Camera") : new GameObject("Main Camera");
            go.tag = "MainCamera";
            go.transform.localPosition = new Vector3(0f, 2f, -10f);
            Host.Add<Camera>(go, ("orthographicSize", 6f));
            var mouse = Host.Child(go, "Mouse wind");
            mouse.layer = Assets.MouseLayer;
            Host.Add<Rigidbody2D>(mouse);
            Host.Add<CircleCollider2D>(mouse, ("radius", 0.3f), ("isTrigger", true));
            Host.Add<MouseWindInfluence>(mouse);
            return go;
        }

        /// <summary>
        /// A background layer following the camera by amount.
        /// </summary>
        internal static GameObject Parallax(string name, Vector3 at, float amount, bool ignoreY)
        {
            var go = Sprited(new GameObject(name), name);
            go.transform.position = at;
            Host.Add<ParallaxEffect>(go, ("parallaxAmount", amount), ("ignoreY", ignoreY));
            return go;
        }

        /// <summary>
        /// A guard standing on ground at y = at.y - 1, patrolling from left units left to right units right.
        /// </summary>
        internal static GameObject Guard(Vector3 at, float left, float right, bool faceRight = true)
        {
            var go = Enemy("Guard", at, faceRight, 3, Anim("walk", 0.8f, ("footstep", 0, 0.2f), ("footstep", 0, 0.6f)),
                Anim("run", 0.5f, ("footstep", 0, 0.1f), ("footstep", 0, 0.35f)), Anim("attack", 0.7f, ("attack", 1, 0.3f), ("attack", 0, 0.45f)),
                Anim("ready", 1f), Anim("ready-start", 0.25f), Anim("ready-end", 0.25f));
            AddEnemy(go, "EnemyGuard", 5f, 0.5f, 1.5f, ("_speed", 2f), ("_acceleration", 4f), ("_patrolWaitTime", 1f), ("_distanceLeft", left),
                ("_distanceRight", right), ("_playformLayer", Assets.Mask("Platforms")), ("_collider", go.GetComponent<CapsuleCollider2D>()),
                ("_chaseSpeed", 4f), ("_chaseAcceleration", 8f), ("_chaseDetectionDistance", 8f), ("_attackEventName", "attack"),
                ("_attackRadius", 2.5f), ("runAnimationName", "run"), ("walkAnimationName", "walk"), ("attackAnimationName", "attack"),
                ("readyAnimationName", "ready"), ("startReadyAnimationName", "ready-start"), ("endReadyAnimationName", "ready-end"),
                ("footstepEvent", "footstep"), ("lookIK", Host.Child(go, "Look IK").transform), ("_sfxMixerGroup", Assets.Sfx),
                ("_attackSounds", Assets.Clips("Guard swing")));
            return go;
        }

        /// <summary>
        /// An archer whose arrows (1 damage) fly from a point in front of it.
        /// </summary>
        internal static GameObject Archer(Vector3 at, bool faceRight)
        {
            var go = Enemy("Archer", at, faceRight, 2, Anim("aim", 1f), Anim("shoot", 0.3f), Anim("reload", 0.9f));
            var (arrow, _) = Projectile("Arrow", 0.15f);
            Host.Add<ArrowController>(arrow, ("_speed", 12f), ("_impactSounds", Assets.Clips("Arrow impact")), ("_sfxMixerGroup", Assets.Sfx));
            AddRanged(go, "EnemyArcherController", 12f, 1f, 2.5f, 60f, 120f, new Vector3(0.9f, 0.5f, 0f), ("_arrowPrefab", arrow),
                ("aimAnimationName", "aim"), ("shootAnimationName", "shoot"), ("reloadAnimationName", "reload"));
            return go;
        }

        /// <summary>
        /// A musketeer: lock-on lines for a second, then a shot ray; an unblockable shot can be dashed through.
        /// </summary>
        internal static GameObject Musketeer(Vector3 at, bool faceRight, bool blockable)
        {
            var go = Enemy("Musketeer", at, faceRight, 2, Anim("aim", 1f), Anim("shoot", 0.3f), Anim("reload", 1.2f, ("reload", 0, 0.6f)));
            var fire = Host.Prefab("Musket fire");
            Host.Add<ParticleSystem>(fire, ("duration", 0.5f));
            var trail = Host.Prefab("Musket trail");
            Host.Add<VisualEffect>(trail);
            Host.Add<MonoBehaviour>(trail);
            AddRanged(go, "EnemyMusketeerController", 14f, 1.5f, 3f, 45f, 90f, new Vector3(0.9f, 0.4f, 0f), ("_lockOnSounds", Assets.Clips("Lock on")),
                ("_reloadSounds", Assets.Clips("Reload")), ("_isBlockableShot", blockable), ("_gunShootingDelay", 1f), ("_attackingAimAngleSpeed", 20f),
                ("fireVfx", fire), ("musketTrailVfx", trail), ("aimAnimationName", "aim"), ("shootAnimationName", "shoot"),
                ("reloadAnimationName", "reload"), ("reloadEvent", "reload"),
                ("_lockOnLinesGradient", new Gradient((0f, new Color(1f, 0f, 0f, 0.2f)), (1f, Color.red))));
            return go;
        }

        /// <summary>
        /// A pickup of amount shurikens, its label shown above 1.
        /// </summary>
        internal static GameObject Shurikens(Vector3 at, int amount)
        {
            var go = Pickup("Shuriken pickup", at);
            var label = Host.Child(go, "Amount");
            label.transform.localPosition = new Vector3(0f, 0.8f, 0f);
            Host.Add<ShurikenPickup>(go, ("_shurikenAmount", amount), ("_shurikenAmountText", Host.Add<TMP_Text>(label)),
                ("_pickupSound", Assets.Clips("Pickup")), ("_sfxMixerGroup", Assets.Sfx));
            return go;
        }

        /// <summary>
        /// An item for the steal objectives.
        /// </summary>
        internal static GameObject Loot(Vector3 at)
        {
            var go = Pickup("Loot", at);
            Host.Add<ObjectivePickup>(go, ("_pickupSound", Assets.Clips("Loot")), ("_sfxMixerGroup", Assets.Sfx));
            return go;
        }

        /// <summary>
        /// The placeholder target: an Enemy-layer trigger of 1 health that any trigger contact kills.
        /// </summary>
        internal static GameObject Target(Vector3 at)
        {
            var go = Sprited(new GameObject("Target") { layer = Assets.EnemyLayer }, "Target");
            go.transform.position = at;
            Host.Add<BoxCollider2D>(go, ("size", new Vector2(1f, 2f)), ("isTrigger", true));
            Host.Add<EnemyHealthSystem>(go, ("sfxMixerGroup", Assets.Sfx), ("onHitSounds", Assets.Clips("Target hit")),
                ("onDeathSounds", Assets.Clips("Target break")));
            Host.Add<ObjectiveTest>(go);
            return go;
        }

        /// <summary>
        /// A trigger zone; its placement sprite removes itself on Awake.
        /// </summary>
        internal static TriggerZone Zone(string name, Vector2 center, Vector2 size)
        {
            var go = Sprited(new GameObject(name), name);
            go.transform.position = center;
            Host.Add<BoxCollider2D>(go, ("size", size), ("isTrigger", true));
            return Host.Add<TriggerZone>(go, ("OnTriggerEnter", new UnityEvent()), ("OnTriggerExit", new UnityEvent()));
        }

        /// <summary>
        /// Wind grass: a sprite that sways when wind sources move inside its trigger.
        /// </summary>
        internal static GameObject Grass(Vector2 center, Vector2 size)
        {
            var go = new GameObject("Grass") { layer = Assets.WindLayer };
            go.transform.position = center;
            Host.Add<BoxCollider2D>(go, ("size", size), ("isTrigger", true));
            Sprited(go, "Grass");
            Host.Add<WindController>(go);
            Host.Add<WindTrigger>(go);
            return go;
        }

        /// <summary>
        /// A wind test object going back and forth between from and to.
        /// </summary>
        internal static GameObject WindTester(Vector3 from, Vector3 to)
        {
            var target = new GameObject("Wind test target");
            target.transform.position = to;
            var go = Sprited(new GameObject("Wind test object"), "Wind test object");
            go.transform.position = from;
            Host.Add<Rigidbody2D>(go);
            Host.Add<BoxCollider2D>(go, ("size", new Vector2(0.5f, 0.5f)), ("isTrigger", true));
            Host.Add<WindTestObject>(go, ("destination", target.transform), ("speed", 2f));
            return go;
        }

        /// <summary>
        /// The "Level" object (Level, MedalSystem) and its "LevelObjectives" child with the LevelStarter,
        /// which is returned; objectives go under it.
        /// </summary>
        internal static GameObject Objectives(LevelData data)
        {
            var level = new GameObject("Level");
            Host.Add<MedalSystem>(level, ("noMedal", Assets.NoMedal));
            var go = Host.Child(level, "LevelObjectives");
            var objectives = Host.Add<LevelObjectives>(go);
            Host.Add<Level>(level, ("levelData", data));
            var starts = new[] { "Move", "Jump", "Dash", "Attack", "Throw", "Block" }.Select(Assets.Action).ToList();
            Host.Add<LevelStarter>(go, ("startActions", starts), ("level", objectives));
            return go;
        }

        /// <summary>
        /// An objective on its own child of "LevelObjectives" (name fields: Reset is editor-only).
        /// </summary>
        internal static T Objective<T>(GameObject objectives, bool mandatory, params (string, object)[] fields) where T : BaseObjective =>
            Host.Add<T>(Host.Child(objectives, typeof(T).Name), fields.Append(("_mandatory", mandatory)).ToArray());

        private static GameObject Sprited(GameObject go, string sprite)
        {
            Host.Add<SpriteRenderer>(go, ("sprite", Assets.Sprite(sprite)));
            return go;
        }

        private static Spine.Animation Anim(string name, float duration, params (string, int, float)[] events) => new(name, duration, events);

        /// <summary>
        /// An Enemy-layer 1x2 capsule with health, a skeleton (idle and death besides the given
        /// animations) and a mark point above its head.
        /// </summary>
        private static GameObject Enemy(string name, Vector3 at, bool faceRight, int health, params Spine.Animation[] animations)
        {
            var go = new GameObject(name) { layer = Assets.EnemyLayer };
            go.transform.SetLocalPositionAndRotation(at, Quaternion.Euler(0f, faceRight ? 0f : 180f, 0f));
            Host.Add<CapsuleCollider2D>(go, ("capsuleSize", new Vector2(1f, 2f)));
            Host.Add<EnemyHealthSystem>(go, ("_maxHealth", health), ("sfxMixerGroup", Assets.Sfx), ("onHitSounds", Assets.Clips(name + " hurt")),
                ("onDeathSounds", Assets.Clips(name + " death")));
            var skeleton = Host.Add<SkeletonAnimation>(go);
            skeleton.Setup(animations.Prepend(Anim("death", 0.8f)).Prepend(Anim("idle", 1.2f)).ToArray());
            skeleton.AnimationState.SetAnimation(0, "idle", true);
            Host.Child(go, "Mark point").transform.localPosition = new Vector3(0f, 1.6f, 0f);
            return go;
        }

        /// <summary>
        /// Adds the enemy class by name (the ranged ones are internal to the game) with its fields.
        /// </summary>
        private static void AddEnemy(GameObject go, string type, float detection, float firstCooldown, float cooldown, params (string, object)[] fields) =>
            typeof(Host).GetMethod(nameof(Host.Add), BindingFlags.Static | BindingFlags.NonPublic)
                .MakeGenericMethod(typeof(EnemyBase).Assembly.GetType(type)).Invoke(null, new object[] { go, fields.Concat(new (string, object)[]
            {
                ("idleAnimationName", "idle"), ("deathAnimationName", "death"), ("_detectionDistance", detection),
                ("_playerLayer", Assets.Mask("Player")), ("_obstaclesLayerMask", Assets.Mask("Platforms")),
                ("_firstAttackCooldown", firstCooldown), ("_attackCooldown", cooldown), ("_markPoint", go.transform.children[0])
            }).ToArray() });

        /// <summary>
        /// A ranged enemy: it aims from a point turned to face backwards (its lock-on lines run along its
        /// local -x), with IK targets for the aim.
        /// </summary>
        private static void AddRanged(GameObject go, string type, float detection, float firstCooldown, float cooldown, float maxAngle, float turnSpeed,
            Vector3 muzzle, params (string, object)[] fields)
        {
            var source = Host.Child(go, "Aim source");
            source.transform.SetLocalPositionAndRotation(muzzle, Quaternion.Euler(0f, 180f, 0f));
            var origin = Host.Child(go, "Aim origin");
            origin.transform.localPosition = new Vector3(0f, muzzle.y, 0f);
            AddEnemy(go, type, detection, firstCooldown, cooldown, fields.Concat(new (string, object)[]
            {
                ("_aimSourcePoint", source.transform), ("_aimMaxAngle", maxAngle), ("_aimTargetIK", Host.Child(go, "Aim IK").transform),
                ("_aimAngleSpeed", turnSpeed), ("_shootingSounds", Assets.Clips(go.name + " shot")), ("_sfxMixerGroup", Assets.Sfx),
                ("_aimTargetIKOriginPoint", origin.transform)
            }).ToArray());
        }

        /// <summary>
        /// A projectile prefab: a body with a small trigger circle and a sprite child.
        /// </summary>
        private static (GameObject, Transform) Projectile(string name, float radius)
        {
            var go = Host.Prefab(name);
            var visual = Sprited(Host.Child(go, "Visual"), name);
            Host.Add<Rigidbody2D>(go);
            Host.Add<CircleCollider2D>(go, ("radius", radius), ("isTrigger", true));
            return (go, visual.transform);
        }

        private static GameObject ShurikenPrefab()
        {
            var (go, visual) = Projectile("Shuriken", 0.2f);
            Host.Add<ShurikenController>(go, ("_speed", 15f), ("_visual", visual), ("_rotationFrequency", 2f), ("_sfxMixerGroup", Assets.Sfx),
                ("_impactSounds", Assets.Clips("Shuriken impact")));
            return go;
        }

        private static GameObject Pickup(string name, Vector3 at)
        {
            var go = Sprited(new GameObject(name), name);
            go.transform.position = at;
            Host.Add<CircleCollider2D>(go, ("radius", 0.5f), ("isTrigger", true));
            return go;
        }

        private static MultiStateMontage Montage(string name, int priority, params (AnimationClip clip, AnimationCondition condition)[] states)
        {
            var montage = Host.Asset<MultiStateMontage>(name);
            Host.Set(montage, "priority", priority);
            Host.Set(montage, "montageData", states.Select(s => new MontageData
            {
                devName = s.clip.name, animation = s.clip, conditions = s.condition == null ? new() : new() { s.condition }
            }).ToList());
            return montage;
        }

        private static AnimationCondition Grounded(bool value) => new()
        {
            parameterName = "grounded", type = AnimationCondition.ParameterType.Bool,
            comparisonOperator = AnimationCondition.Operator.Equal, boolValue = value
        };
    }
}
