/*
 * Holds two fixed lookup tables, PorNavio and PorArma, that map an integer id to a pair of
 * Habilidade records, each record carrying a display name, a key string and a description. Both
 * tables are built by static field initializers the first time the class is touched, and nothing
 * here loads, checks or changes them afterwards. Every entry in either table holds exactly two
 * records, so a caller that has found an id can read slots 0 and 1 without checking the length.
 * The same text and key strings recur under different ids, but each occurrence is a separate
 * object.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Static class with no methods, so every use is a direct read of the public dictionaries. For
/// example, PorNavio[2][1].Chave gives "FireBall" and PorArma[8][0].Chave gives "VoidMines". The
/// indexer throws KeyNotFoundException for an id that has no entry, such as 1. TryGetValue returns
/// false for such an id and leaves the out array null. Each table is filled through Dictionary.Add,
/// so adding an id that is already present makes type initialization fail on first access. The
/// readonly modifier only fixes the dictionary reference. Entries, arrays and records can still be
/// changed at runtime, and those changes affect every reader. Dictionary is not safe for writes
/// that run at the same time as other reads or writes.
/// </summary>
public static class DntSkillsData
{
    // Habilidades por Navio
    public static readonly Dictionary<int, Habilidade[]> PorNavio = new Dictionary<int, Habilidade[]>()
    {
        { 2, new Habilidade[] { new Habilidade { Nome="Flame Breath", Chave="FireBreath", Desc="A cone of fire that ignites enemies for damage over time." }, new Habilidade { Nome="Fireball", Chave="FireBall", Desc="Fiery projectile that deals damage over time on impact." } } },
        { 3, new Habilidade[] { new Habilidade { Nome="Frost Breath", Chave="FrostBreath", Desc="Breathes a cone of cold that slows and damages enemies." }, new Habilidade { Nome="Ice Shard", Chave="IceShard", Desc="The ice shard explodes into 6 smaller projectiles on impact." } } },
        { 4, new Habilidade[] { new Habilidade { Nome="Shock Breath", Chave="Lightning_Strike", Desc="Lightning electrocutes a single target in front of you." }, new Habilidade { Nome="Electric Charge", Chave="ElectricCharge", Desc="Arcfury strikes forward like a bolt of lightning, damaging opponents in his path." } } },
        { 11, new Habilidade[] { new Habilidade { Nome="Sand Blast", Chave="SandBreath", Desc="A continuous blast of hot sands in a wide forward arc." }, new Habilidade { Nome="Sandstorm", Chave="SandStorm", Desc="Summons a whirlwind that seeks nearby enemies." } } },
        { 10, new Habilidade[] { new Habilidade { Nome="Poison Breath", Chave="PoisonBreath", Desc="Poisonous slime blasts in a wide arc, causing damage over time." }, new Habilidade { Nome="Noxious Cloud", Chave="PoisonCloud", Desc="A lingering cloud of poisonous gasses that causes damage over time." } } },
        { 70, new Habilidade[] { new Habilidade { Nome="Landslide", Chave="Landslide", Desc="A swooping attack that smashes your foes." }, new Habilidade { Nome="Horns", Chave="Horns", Desc="A crown of piercing horns crushes all obstacles." } } },
        { 12, new Habilidade[] { new Habilidade { Nome="Starfire", Chave="Starfire", Desc="Fires orbs of starfire that fly at nearby enemies." }, new Habilidade { Nome="Supernova", Chave="Supernova", Desc="Unleashes an explosion of starfire around the Novastar." } } },
        { 13, new Habilidade[] { new Habilidade { Nome="Unholy Mist", Chave="UnholyMist", Desc="Breathes a cloud of despair forward that damages enemies"}, new Habilidade { Nome="Bone Shards", Chave="Boneshards", Desc="Shards of bone orbit the Direbone, dealing grievous damage."} } },
        { 14, new Habilidade[] { new Habilidade { Nome="Soul Siphon", Chave="Soul_Siphon", Desc="Siphons life energy from nearby enemies." }, new Habilidade { Nome="Dissipate", Chave="Dissapate", Desc="Become mist and teleport to the targeted location." } } },
        { 24, new Habilidade[] { new Habilidade { Nome="Sun Beam", Chave="Sunbeam", Desc="A narrow beam of pure blistering sunlight." }, new Habilidade { Nome="Solar Flare", Chave="SolarFlare", Desc="A sphere of concentrated solar energy that damages enemies." } } },
        { 71, new Habilidade[] { new Habilidade { Nome="Moon Beam", Chave="MoonBeam", Desc="A narrow, sharp moonbeam pierces the foe." }, new Habilidade { Nome="Eclipse", Chave="Eclipse", Desc="A sphere of moonlight that drains health and mana from enemies." } } },
        { 96, new Habilidade[] { new Habilidade { Nome="Blood Breath", Chave="BloodBreath", Desc="Breath of Blood – Slowly drains Health from enemies, or regenerates allies." }, new Habilidade { Nome="Mana Breath", Chave="Breath_of_Spirit", Desc="Breath of Spirit – Drains Mana from enemies, or grants it to allies."}}},
        { 103, new Habilidade[] { new Habilidade { Nome="Tar Breath", Chave="TarBreath", Desc="A sticky spray of tar that burns for damage over time." }, new Habilidade { Nome="Gyrobomber", Chave="Gyrobomber", Desc="Deploy the gyrobomber turret to defend an area." } } },
        { 106, new Habilidade[] { new Habilidade { Nome="Fear Swarm", Chave="Fearswarm", Desc="A short-range, rapid fire, attack that seeks enemies." }, new Habilidade { Nome="Flames of Terror", Chave="FireWings", Desc="Ignites the Nightmare’s wings, imparting intense fiery damage on contact." } } },
        { 123, new Habilidade[] { new Habilidade { Nome="Boulder Breath", Chave="BoulderBreath", Desc="Spits a boulder that ricochets when it hits something, dealing damage." }, new Habilidade { Nome="Stoneform", Chave="Stoneform", Desc="While invulnerable, you can't hurl boulders." } } },
        { 170, new Habilidade[] { new Habilidade { Nome="Aetherflies", Chave="NaturesBreath", Desc="An aetherfly swarm seeks out the closest enemy." }, new Habilidade { Nome="Nari's Haven", Chave="ArborWall", Desc="Nari extends a branch to shelter the dragon." } } },
        { 171, new Habilidade[] { new Habilidade { Nome="Inner Fire", Chave="InnerFire", Desc="Red-hot slag spews forth in a forward arc." }, new Habilidade { Nome="Forge Rippers", Chave="ForgeRippers", Desc="Dual shards of red-hot steel fire straight in a forward line." } } },
        { 253, new Habilidade[] { new Habilidade { Nome="Torrent Breath", Chave="TorrentBreath", Desc="Display" }, new Habilidade { Nome="Geyser", Chave="Geyser", Desc="Display" } } },
        { 265, new Habilidade[] { new Habilidade { Nome="Poison Spit", Chave="PoisonSpit", Desc="EFiery projectile that deals damage over time on impact.plosive ranged attack that deals extra damage over time." }, new Habilidade { Nome="Tail Strike", Chave="Sting_Punch", Desc="A powerful tail strike that punches through enemies with its venomous stinger." } } },
        { 3281, new Habilidade[] { new Habilidade { Nome="Sun Beam", Chave="JungleMist", Desc="A narrow beam of pure blistering sunlight." }, new Habilidade { Nome="Warrior Spirits", Chave="WarriorSpirits", Desc="" } } },
        { 3291, new Habilidade[] { new Habilidade { Nome="Emperor's Spear", Chave="EmporersSpear", Desc="" }, new Habilidade { Nome="Ethereal Warrior", Chave="EtherealWarriors", Desc="" } } },
        { 4325, new Habilidade[] { new Habilidade { Nome="Bubble Breath", Chave="ChurningSeas", Desc="" }, new Habilidade { Nome="Hydrosphere", Chave="RushingWaters", Desc="" } } },
        { 4378, new Habilidade[] { new Habilidade { Nome="Rot Breath", Chave="RotBreath", Desc="" }, new Habilidade { Nome="Putrid Blast", Chave="PutridBlast", Desc="" } } },
        { 4383, new Habilidade[] { new Habilidade { Nome="Paper Breath", Chave="KamiNoTori", Desc="" }, new Habilidade { Nome="KamiSoko", Chave="KamiSoko", Desc="" } } },
        { 4400, new Habilidade[] { new Habilidade { Nome="Magma Breath", Chave="Re'o_Rano", Desc="display desc" }, new Habilidade { Nome="Meteor Storm", Chave="Meteor_Shower", Desc="Display Desc" } } },
        { 4423, new Habilidade[] { new Habilidade { Nome="Thorn Breath", Chave="ThornBreath", Desc="" }, new Habilidade { Nome="Thorn Snap", Chave="Briarthrash", Desc="" } } },
        { 4430, new Habilidade[] { new Habilidade { Nome="Gas Breath", Chave="Pressure_Blast", Desc="" }, new Habilidade { Nome="Gas Mine", Chave="Delicate_Egg", Desc="" } } },
        { 4444, new Habilidade[] { new Habilidade { Nome="Tongue Of Flame", Chave="TongueOfFlame", Desc="A stream of fire that explodes for AOE damage upon impact." }, new Habilidade { Nome="Call to Kine", Chave="CallOfKine", Desc="" } } },
        { 4473, new Habilidade[] { new Habilidade { Nome="Flames of Perdition", Chave="FlamesofPerdition", Desc="" }, new Habilidade { Nome="Dive Of Devastation", Chave="DiveofDevastation", Desc="" } } },
        { 4514, new Habilidade[] { new Habilidade { Nome="Poison Breath", Chave="PoisonBreath", Desc="Poisonous slime blasts in a wide arc, causing damage over time." }, new Habilidade { Nome="Noxious Cloud", Chave="PoisonCloud", Desc="A lingering cloud of poisonous gasses that causes damage over time." } } },
        { 4529, new Habilidade[] { new Habilidade { Nome="TongueLash", Chave="TongueLash", Desc="" }, new Habilidade { Nome="Shadow Form", Chave="ShadowForm", Desc="" } } },
        { 4566, new Habilidade[] { new Habilidade { Nome="Flame Breath", Chave="FireBreath", Desc="A cone of fire that ignites enemies for damage over time." }, new Habilidade { Nome="Fireball", Chave="FireBall", Desc="Fiery projectile that deals damage over time on impact." } } },
        { 4579, new Habilidade[] { new Habilidade { Nome="Napalm Breath", Chave="NapalmBreath", Desc="" }, new Habilidade { Nome="Golden Armor", Chave="GoldenArmor", Desc="" } } },
        { 4597, new Habilidade[] { new Habilidade { Nome="Double Beam", Chave="EarthstarsLight", Desc="Beams fire from horns." }, new Habilidade { Nome="Prismatic Armor", Chave="Refraction", Desc="" } } },
        { 5623, new Habilidade[] { new Habilidade { Nome="Deep Burst", Chave="AshBurst", Desc="" }, new Habilidade { Nome="Mighty Rally", Chave="InexorableAura", Desc="" } } },
        { 5656, new Habilidade[] { new Habilidade { Nome="Ice Storm", Chave="Icestorm", Desc="" }, new Habilidade { Nome="Hoarfrost", Chave="Hoarfrost", Desc="" } } },
        { 5684, new Habilidade[] { new Habilidade { Nome="Bile Shot", Chave="BileShot", Desc="" }, new Habilidade { Nome="Buzz Bombs", Chave="BuzzBombs", Desc="" } } },
        { 5704, new Habilidade[] { new Habilidade { Nome="Fireball", Chave="Netherburst", Desc="EFiery projectile that deals damage over time on impact.plosive ranged attack that deals extra damage over time." }, new Habilidade { Nome="Electric Charge", Chave="RiftStorm", Desc="Arcfury strikes forward like a bolt of lightning, damaging opponents in his path." } } },
        { 5710, new Habilidade[] { new Habilidade { Nome="Tail Thrash", Chave="TailThrash", Desc="" }, new Habilidade { Nome="Rage", Chave="Rage", Desc="" } } },
        { 5735, new Habilidade[] { new Habilidade { Nome="Devour", Chave="SoulsLight", Desc="" }, new Habilidade { Nome="Charge", Chave="Charge", Desc="" } } },
        { 5749, new Habilidade[] { new Habilidade { Nome="Forge Rippers", Chave="ForgeRippers", Desc="" }, new Habilidade { Nome="Missile Pack", Chave="MissilePack", Desc="" } } },
        { 5753, new Habilidade[] { new Habilidade { Nome="Shoggspurt", Chave="Shoggspurt", Desc="" }, new Habilidade { Nome="Eyeof Chaos", Chave="EyeofChaos", Desc="" } } },
        { 5806, new Habilidade[] { new Habilidade { Nome="Screech", Chave="Screech", Desc="A cone of fire that ignites enemies for damage over time." }, new Habilidade { Nome="Echolocation", Chave="Echolocation", Desc="Damages everyone on the enemy team." } } },
        { 5811, new Habilidade[] { new Habilidade { Nome="Ancient's Wrath", Chave="AncientsWrath", Desc="" }, new Habilidade { Nome="Mindbreaker", Chave="Mindbreaker", Desc="" } } },
        { 5815, new Habilidade[] { new Habilidade { Nome="Slash", Chave="", Desc="display desc" }, new Habilidade { Nome="Ascend", Chave="Ascend", Desc="While invulnerable, you can't hurl boulders." } } },
    };

    // Habilidades por Arma
    public static readonly Dictionary<int, Habilidade[]> PorArma = new Dictionary<int, Habilidade[]>()
    {
        { 8, new Habilidade[] { new Habilidade { Nome="Void Mines", Chave="VoidMines", Desc="A mine that explodes on contact, causing splash damage." }, new Habilidade { Nome="Teleport: Hoard", Chave="TeleportHoard", Desc="Returns you to the nearest friendly hoard." } } },
        { 6, new Habilidade[] { new Habilidade { Nome="Heal", Chave="Heal", Desc="Eir’s Glory instantly heals some of your damage." }, new Habilidade { Nome="Sanctuary", Chave="Sanctuary", Desc="Heals friendly units within and protects them from damage." } } },
        { 7, new Habilidade[] { new Habilidade { Nome="Regen Mana", Chave="RegenMana", Desc="Returns mana over time to you and nearby riders." }, new Habilidade { Nome="Mana Well", Chave="Manawell", Desc="A well that drains enemy mana and replenishes allies." } } },
        { 5, new Habilidade[] { new Habilidade { Nome="Spread Shot", Chave="Spreadshot", Desc="A fan of arrows explodes in the forward arc." }, new Habilidade { Nome="Arrow Storm", Chave="Arrowstorm", Desc="A hail of arrows falls over a large Area of Effect." } } },
        { 9, new Habilidade[] { new Habilidade { Nome="Lava Burst", Chave="Lavaburst", Desc="An aura of fire that burns enemies who come too close." }, new Habilidade { Nome="Living Flame", Chave="Livingflame", Desc="Self-guided fireballs are fired from the sword." } } },
        { 72, new Habilidade[] { new Habilidade { Nome="Lightning Storm", Chave="LightningStorm", Desc="Creates a stationary AoE that deals increasing damage based on the number of players who are in the storm." }, new Habilidade { Nome="Electrocute", Chave="Electrocute", Desc="Chooses a single nearby enemy and strikes them with a blast of lightning." } } },
        { 74, new Habilidade[] { new Habilidade { Nome="Joust", Chave="Joust", Desc="Dash forward, spearing targets and slowing their flight." }, new Habilidade { Nome="Dragoon's Focus", Chave="DragoonsFocus", Desc="All attacks do extra damage for a short time." } } },
        { 91, new Habilidade[] { new Habilidade { Nome="Tanglevines", Chave="Tanglevines", Desc="Creates seeds that slow enemies who collide with them." }, new Habilidade { Nome="Restoring Salve", Chave="HealingSalve", Desc="Drops a salve which restores health and mana on contact." } } },
        { 92, new Habilidade[] { new Habilidade { Nome="Chronoshift", Chave="Chronoshift", Desc="Allies within the time bubble gain a speed boost." }, new Habilidade { Nome="Time rift", Chave="TimeRift", Desc="Slows time for all caught within its bubble." } } },
        { 93, new Habilidade[] { new Habilidade { Nome="Binding Strike", Chave="BindingStrike", Desc="A forward firing projectile that slows and damages the target." }, new Habilidade { Nome="Thresher", Chave="Thresher", Desc="Drops whirling spiked doom." } } },
        { 118, new Habilidade[] { new Habilidade { Nome="Phantom Blade", Chave="PhantomBlade", Desc="A ghostly scythe materializes and scribes a wicked slash to the forward arc." }, new Habilidade { Nome="Grim Harvest", Chave="GrimHarvest", Desc="The Harvester flies forth in a straight line, then returns." } } },
        { 119, new Habilidade[] { new Habilidade { Nome="Pact of Power", Chave="PactOfPower", Desc="Takes from the rider’s health to increase the rider’s mana." }, new Habilidade { Nome="Pact of Life", Chave="PactOfLife", Desc="Takes from the rider’s mana pool to restore the rider’s health." } } },
        { 120, new Habilidade[] { new Habilidade { Nome="Alpha Gate", Chave="AlphaGate", Desc="Creates a stationary entrance to an astral bridge, paired with the Omega Gate." }, new Habilidade { Nome="Omega Gate", Chave="OmegaGate", Desc="Creates a stationary entrance to an astral bridge, paired with the Alpha Gate." } } },
        { 121, new Habilidade[] { new Habilidade { Nome="Rhyme of Life", Chave="RhymeOfLife", Desc="Creates an aura that grants life to those in the vicinity of the Rider." }, new Habilidade { Nome="Ballad of Power", Chave="BalladOfPower", Desc="Creates an aura that grants mana to those in the vicinity of the Rider." } } },
        { 122, new Habilidade[] { new Habilidade { Nome="Avenger", Chave="Avenger", Desc="Boosts damage dealt and received when an ally falls." }, new Habilidade { Nome="Retribution", Chave="Retribution", Desc="When you die, you deal radius damage with each charge." } } },
        { 124, new Habilidade[] { new Habilidade { Nome="Hyperion's Echo", Chave="HyperionsEcho", Desc="Heals everyone on your team." }, new Habilidade { Nome="Astaroth's Echo", Chave="AstarothsEcho", Desc="Damages everyone on the enemy team." } } },
        { 138, new Habilidade[] { new Habilidade { Nome="Astral Ward", Chave="AstralWardNew", Desc="Big Shield" }, new Habilidade { Nome="Deflect", Chave="Deflect", Desc="Projects a shield outward that damages and shoves enemies." } } },
        { 183, new Habilidade[] { new Habilidade { Nome="Phoenix Fire", Chave="PhoenixFire", Desc="" }, new Habilidade { Nome="Sky Fire", Chave="SkyFire", Desc="" } } },
        { 190, new Habilidade[] { new Habilidade { Nome="Magic Missile", Chave="ManaBolt", Desc="Fires magic missiles that fly at nearby enemies." }, new Habilidade { Nome="Mana Buff", Chave="ManaFocus", Desc="Creates an aura that grants mana to the Rider." } } },
        { 256, new Habilidade[] { new Habilidade { Nome="Cold Snap", Chave="Coldsnap", Desc="coming soon" }, new Habilidade { Nome="ICE WALL", Chave="", Desc="A destructible energy wall, allies may pass through" } } },
        { 3292, new Habilidade[] { new Habilidade { Nome="Dragon Blossom", Chave="DragonBlossom", Desc="" }, new Habilidade { Nome="Wudengs Mantle", Chave="WudengsMantle", Desc="" } } },
        { 3325, new Habilidade[] { new Habilidade { Nome="Tidal Wave", Chave="TidalWave", Desc="You launch a dense wave of projectiles in a frontal arc that deals 500 damage." }, new Habilidade { Nome="HealingStorm", Chave="HealingStorm", Desc="Heals friendly units within and protects them from damage." } } },
        { 4334, new Habilidade[] { new Habilidade { Nome="Spirit Attack", Chave="SpiritAttack", Desc="" }, new Habilidade { Nome="Wrath of the Fallen", Chave="WrathoftheFallen", Desc="You gain 50% mana steal with your loadouts for 10 seconds." } } },
        { 4398, new Habilidade[] { new Habilidade { Nome="Precise Arrow", Chave="PreciseArrow", Desc="" }, new Habilidade { Nome="Killing Shot", Chave="KillingShot", Desc="" } } },
        { 4399, new Habilidade[] { new Habilidade { Nome="Glyph Asccendant", Chave="GlyphAscendant", Desc="" }, new Habilidade { Nome="Unity Gift", Chave="MarkMadeFlesh", Desc="" } } },
        { 4425, new Habilidade[] { new Habilidade { Nome="Iron Fist", Chave="IronFist", Desc="" }, new Habilidade { Nome="Fracture Ball", Chave="FractureBall", Desc="" } } },
        { 4427, new Habilidade[] { new Habilidade { Nome="Aura Of Authority", Chave="AuraOfAuthority", Desc="" }, new Habilidade { Nome="Cloak Of Dominion", Chave="CloakOfDominion", Desc="" } } },
        { 4449, new Habilidade[] { new Habilidade { Nome="Trick", Chave="Trick", Desc="" }, new Habilidade { Nome="Treat", Chave="Treat", Desc="" } } },
        { 4520, new Habilidade[] { new Habilidade { Nome="Hammer Throw", Chave="HammerThrow", Desc="" }, new Habilidade { Nome="Hammer Chain", Chave="HammerChainLightning", Desc="" } } },
        { 4536, new Habilidade[] { new Habilidade { Nome="Purify", Chave="Purify", Desc="" }, new Habilidade { Nome="Wrath", Chave="Wrath", Desc="" } } },
        { 4567, new Habilidade[] { new Habilidade { Nome="Nothing1", Chave="", Desc="Nothing" }, new Habilidade { Nome="Nothing2", Chave="", Desc="Nothing" } } },
        { 4580, new Habilidade[] { new Habilidade { Nome="Foe Chaser", Chave="BattleThrow", Desc="" }, new Habilidade { Nome="Battle Chop", Chave="BattleChop", Desc="" } } },
        { 4594, new Habilidade[] { new Habilidade { Nome="Lava Burst", Chave="WhipThrash", Desc="An aura of fire that burns enemies who come too close." }, new Habilidade { Nome="Minion Snap", Chave="MinionSnap", Desc="" } } },
        { 5667, new Habilidade[] { new Habilidade { Nome="Icestars", Chave="Icestars", Desc="" }, new Habilidade { Nome="Solar Flare", Chave="ColdRazor", Desc="A sphere of concentrated solar energy that damages enemies." } } },
        { 5697, new Habilidade[] { new Habilidade { Nome="Nether Strike", Chave="NetherStrike", Desc="" }, new Habilidade { Nome="Sky Rip", Chave="SkyRip", Desc="" } } },
        { 5702, new Habilidade[] { new Habilidade { Nome="Triplets Wrath", Chave="TripletsWrath", Desc="" }, new Habilidade { Nome="Thresher", Chave="BeamMines", Desc="Drops whirling spiked doom." } } },
        { 5709, new Habilidade[] { new Habilidade { Nome="Plunging Stab", Chave="PlungingStab", Desc="" }, new Habilidade { Nome="Lava Burst", Chave="CavernBite", Desc="" } } },
        { 5732, new Habilidade[] { new Habilidade { Nome="Unseen Fist", Chave="TrapMines", Desc="A scattering of energy mines is cast from the staff." }, new Habilidade { Nome="Locksphere", Chave="Boobytrap", Desc="A prison of energy that entraps your foes until destroyed." } } },
        { 5736, new Habilidade[] { new Habilidade { Nome="Warding Stones", Chave="Spinner", Desc="Circling violently protecting the rider." }, new Habilidade { Nome="Well Aimed Shot", Chave="Rock", Desc="With deadly aim the rider launches a bullet." } } },
        { 5738, new Habilidade[] { new Habilidade { Nome="Blood Sacrifice", Chave="BloodSacrifice", Desc="Sacrifice health to leave healing blood drops behind" }, new Habilidade { Nome="Titan's Fury", Chave="TitansFury", Desc="Potentially marks an enemy to explode upon death" } } },
        { 5744, new Habilidade[] { new Habilidade { Nome="Web", Chave="Cobwebs", Desc="A forward firing projectile that slows and damages the target." }, new Habilidade { Nome="Web", Chave="Ambush", Desc="" } } },
        { 5816, new Habilidade[] { new Habilidade { Nome="KamiSoko", Chave="Shatter", Desc="" }, new Habilidade { Nome="KamiSoko", Chave="RubyShield", Desc="" } } },
    };

    /// <summary>
    /// Mutable reference type with public fields and no constructor, so any field not set by an
    /// object initializer stays null. Every record in the tables sets all three fields. Because the
    /// arrays hold references, changing a record obtained from one lookup changes what later
    /// lookups of that id return.
    /// </summary>
    public class Habilidade
    {
        /// <summary>
        /// Display name only, and not unique even within one id. Id 5744 has two "Web" entries and
        /// id 5816 has two "KamiSoko" entries, each pair with a different Chave. "Sun Beam" appears
        /// under ids 24 and 3281 with different keys. Use the slot index or Chave, not Nome, to
        /// tell the two records of a pair apart.
        /// </summary>
        public string Nome;
        /// <summary>
        /// Key string for the ability; the comparison is ordinal and case-sensitive unless the
        /// caller chooses otherwise. It is not unique across ids: "FireBreath" appears under 2 and
        /// 4566, "PoisonBreath" under 10 and 4514, and "ForgeRippers" under 171 and 5749. A reverse
        /// search from Chave to id can therefore return several ids. Some records hold an empty
        /// string here, such as id 5815 slot 0, id 256 slot 1 and both slots of id 4567. Code that
        /// resolves the key should handle a blank value rather than expect a match.
        /// </summary>
        public string Chave;
        /// <summary>
        /// Free text meant for display; it may be an empty string, as in most entries from id 3281
        /// upward. Some texts contain non-ASCII typographic characters, such as the right single
        /// quote under weapon id 6 and the en dash under ship id 96. Any font or text path that
        /// shows this field must support those characters.
        /// </summary>
        public string Desc;
    }
}
