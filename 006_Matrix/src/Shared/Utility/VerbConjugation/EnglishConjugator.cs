/*
 * Conjugates English verbs for a requested mood, tense and grammatical person, and also maps
 * conjugated forms or short phrases back toward a base verb. ConjugateVerb normalizes the input
 * and checks mood and tense against case-insensitive sets. It then hands the bare verb to one
 * helper per mood, which switches on tense and builds the result from an auxiliary plus a simple
 * form or participle. Those forms come from a static table of irregular verbs when the verb is
 * listed there, and otherwise from the spelling rules in AddThirdPersonS, AddEd and AddIng. The
 * reverse lookups, GetInfinitiveFromConjugatedVerb and ExtractVerbAtEndOfPhrase, reuse the same
 * table plus suffix heuristics. Every field is static readonly and the class's own methods only
 * read them, so calls are independent and need no particular order.
 */
using System;
using Matrix.Shared.Utility;
using System.Collections.Generic;
using System.Linq;

namespace Matrix.Shared.Utility.VerbConjugation
{
    /// <summary>
    /// English implementation of the base class's conjugation contract. Mood and tense strings
    /// reach the private helpers already lowercased. The persona is optional: a null persona gives
    /// the unmarked base form in the simple present and selects "have" in the perfect tenses.
    /// </summary>
    public class EnglishConjugator : VerbConjugatorBase
    {
        /// <summary>
        /// Moods accepted by ConjugateVerb, compared with OrdinalIgnoreCase so "Indicative" and
        /// "indicative" both pass. Each entry needs a matching case in ConjugateVerb's mood switch;
        /// a mood added here without one produces the "Mood not handled." text instead of a
        /// conjugation.
        /// </summary>
        private static readonly HashSet<string> _validMoods = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "indicative",
            "subjunctive",
            "conditional",
            "imperative",
            "infinitive",
            "participle",
            "gerund"
        };

        /// <summary>
        /// Tenses accepted by ConjugateVerb, checked independently of the mood, so any listed mood
        /// paired with any listed tense passes validation. Plain "perfect" is here for the
        /// conditional, infinitive and gerund helpers. When the chosen mood helper has no branch
        /// for the tense, as with subjunctive plus "future", that helper returns
        /// ToDisplayWhenNotConjugatable.
        /// </summary>
        private static readonly HashSet<string> _validTenses = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "present",
            "past",
            "future",
            "present perfect",
            "past perfect",
            "future perfect",
            "perfect",
            "present continuous",
            "past continuous",
            "future continuous",
            "present perfect continuous",
            "past perfect continuous",
            "future perfect continuous"
        };

        /// <summary>
        /// Mood and tense pairs this conjugator reports through ValidMoodsAndTenses and
        /// GetValidMoodsAndTenses; ConjugateVerb does not consult this set when it validates input.
        /// The entries are capitalized, and passing one back to ConjugateVerb still works because
        /// both strings are lowercased before dispatch.
        /// </summary>
        private static readonly HashSet<MoodAndTense> _validMoodsAndTenses = new HashSet<MoodAndTense>
        {
            new MoodAndTense("Indicative", "Present"),
            new MoodAndTense("Indicative", "Past"),
            new MoodAndTense("Indicative", "Future"),
            new MoodAndTense("Indicative", "Present Perfect"),
            new MoodAndTense("Indicative", "Past Perfect"),
            new MoodAndTense("Indicative", "Future Perfect"),
            new MoodAndTense("Indicative", "Present Continuous"),
            new MoodAndTense("Indicative", "Past Continuous"),
            new MoodAndTense("Indicative", "Future Continuous"),
            new MoodAndTense("Indicative", "Present Perfect Continuous"),
            new MoodAndTense("Indicative", "Past Perfect Continuous"),
            new MoodAndTense("Indicative", "Future Perfect Continuous"),
            new MoodAndTense("Subjunctive", "Present"),
            new MoodAndTense("Subjunctive", "Past"),
            new MoodAndTense("Subjunctive", "Past Perfect"),
            new MoodAndTense("Conditional", "Present"),
            new MoodAndTense("Conditional", "Perfect"),
            new MoodAndTense("Imperative", "Present"),
            new MoodAndTense("Infinitive", "Present"),
            new MoodAndTense("Infinitive", "Perfect"),
            new MoodAndTense("Participle", "Present"),
            new MoodAndTense("Participle", "Past"),
            new MoodAndTense("Gerund", "Present"),
            new MoodAndTense("Gerund", "Perfect")
        };
        /// <summary>
        /// Maps each person to its English subject pronoun for ConvertPersonaToEnglish. Both
        /// second-person values map to the same "you", and third singular maps to the combined
        /// label "he/she/it" rather than a single pronoun.
        /// </summary>
        private static readonly Dictionary<Shared.Enums.Persona, string> PersonaToEnglish = new Dictionary<Shared.Enums.Persona, string>
        {
            { Shared.Enums.Persona.FirstSingular, "I" },
            { Shared.Enums.Persona.SecondSingular, "you" },
            { Shared.Enums.Persona.ThirdSingular, "he/she/it" },
            { Shared.Enums.Persona.FirstPlural, "we" },
            { Shared.Enums.Persona.SecondPlural, "you" },
            { Shared.Enums.Persona.ThirdPlural, "they" }
        };
        /// <summary>
        /// Irregular forms keyed by infinitive and compared case-insensitively. The collection
        /// initializer calls Add, so a duplicate key throws while the type is being initialized and
        /// makes the whole class unusable. In each entry the Present string holds the
        /// third-person-singular form before the "/" and the form for other persons after it.
        /// Generation takes the first alternative of Past and PastParticiple, while
        /// GetInfinitiveFromConjugatedVerb accepts any alternative. For example, "burn" conjugates
        /// to "burnt" in the past, yet "burned" is still found in the split past list when mapping
        /// back.
        /// </summary>
        private static readonly Dictionary<string, IrregularVerbForms> IrregularVerbs = new Dictionary<string, IrregularVerbForms>(StringComparer.OrdinalIgnoreCase)
        {
            { "abide", new IrregularVerbForms("abide", "abides/abide", "abode/abided", "abode/abided", "abiding") },
            { "arise", new IrregularVerbForms("arise", "arises/arise", "arose", "arisen", "arising") },
            { "awake", new IrregularVerbForms("awake", "awakes/awake", "awoke", "awoken", "awaking") },
            { "be", new IrregularVerbForms("be", "am/is/are", "was/were", "been", "being") },
            { "bear", new IrregularVerbForms("bear", "bears/bear", "bore", "born/borne", "bearing") },
            { "beat", new IrregularVerbForms("beat", "beats/beat", "beat", "beaten/beat", "beating") },
            { "become", new IrregularVerbForms("become", "becomes/become", "became", "become", "becoming") },
            { "befall", new IrregularVerbForms("befall", "befalls/befall", "befell", "befallen", "befalling") },
            { "beget", new IrregularVerbForms("beget", "begets/beget", "begot/begat", "begotten", "begetting") },
            { "begin", new IrregularVerbForms("begin", "begins/begin", "began", "begun", "beginning") },
            { "behold", new IrregularVerbForms("behold", "beholds/behold", "beheld", "beheld", "beholding") },
            { "bend", new IrregularVerbForms("bend", "bends/bend", "bent", "bent", "bending") },
            { "bereave", new IrregularVerbForms("bereave", "bereaves/bereave", "bereaved/bereft", "bereaved/bereft", "bereaving") },
            { "beseech", new IrregularVerbForms("beseech", "beseeches/beseech", "besought/beseeched", "besought/beseeched", "beseeching") },
            { "beset", new IrregularVerbForms("beset", "besets/beset", "beset", "beset", "besetting") },
            { "bet", new IrregularVerbForms("bet", "bets/bet", "bet", "bet", "betting") },
            { "bid", new IrregularVerbForms("bid", "bids/bid", "bid/bade", "bid/bidden", "bidding") },
            { "bind", new IrregularVerbForms("bind", "binds/bind", "bound", "bound", "binding") },
            { "bite", new IrregularVerbForms("bite", "bites/bite", "bit", "bitten", "biting") },
            { "bleed", new IrregularVerbForms("bleed", "bleeds/bleed", "bled", "bled", "bleeding") },
            { "blow", new IrregularVerbForms("blow", "blows/blow", "blew", "blown", "blowing") },
            { "break", new IrregularVerbForms("break", "breaks/break", "broke", "broken", "breaking") },
            { "breed", new IrregularVerbForms("breed", "breeds/breed", "bred", "bred", "breeding") },
            { "bring", new IrregularVerbForms("bring", "brings/bring", "brought", "brought", "bringing") },
            { "broadcast", new IrregularVerbForms("broadcast", "broadcasts/broadcast", "broadcast", "broadcast", "broadcasting") },
            { "build", new IrregularVerbForms("build", "builds/build", "built", "built", "building") },
            { "burn", new IrregularVerbForms("burn", "burns/burn", "burnt/burned", "burnt/burned", "burning") },
            { "burst", new IrregularVerbForms("burst", "bursts/burst", "burst", "burst", "bursting") },
            { "bust", new IrregularVerbForms("bust", "busts/bust", "bust/busted", "bust/busted", "busting") },
            { "buy", new IrregularVerbForms("buy", "buys/buy", "bought", "bought", "buying") },
            { "cast", new IrregularVerbForms("cast", "casts/cast", "cast", "cast", "casting") },
            { "catch", new IrregularVerbForms("catch", "catches/catch", "caught", "caught", "catching") },
            { "chide", new IrregularVerbForms("chide", "chides/chide", "chid/chided", "chid/chidden/chided", "chiding") },
            { "choose", new IrregularVerbForms("choose", "chooses/choose", "chose", "chosen", "choosing") },
            { "clap", new IrregularVerbForms("clap", "claps/clap", "clapped/clapt", "clapped/clapt", "clapping") },
            { "cling", new IrregularVerbForms("cling", "clings/cling", "clung", "clung", "clinging") },
            { "clothe", new IrregularVerbForms("clothe", "clothes/clothe", "clothed/clad", "clothed/clad", "clothing") },
            { "come", new IrregularVerbForms("come", "comes/come", "came", "come", "coming") },
            { "cost", new IrregularVerbForms("cost", "costs/cost", "cost", "cost", "costing") },
            { "creep", new IrregularVerbForms("creep", "creeps/creep", "crept", "crept", "creeping") },
            { "crow", new IrregularVerbForms("crow", "crows/crow", "crowed/crew", "crowed", "crowing") },
            { "cut", new IrregularVerbForms("cut", "cuts/cut", "cut", "cut", "cutting") },
            { "dare", new IrregularVerbForms("dare", "dares/dare", "dared/durst", "dared", "daring") },
            { "deal", new IrregularVerbForms("deal", "deals/deal", "dealt", "dealt", "dealing") },
            { "dig", new IrregularVerbForms("dig", "digs/dig", "dug", "dug", "digging") },
            { "dive", new IrregularVerbForms("dive", "dives/dive", "dove/dived", "dived", "diving") },
            { "do", new IrregularVerbForms("do", "does/do", "did", "done", "doing") },
            { "draw", new IrregularVerbForms("draw", "draws/draw", "drew", "drawn", "drawing") },
            { "dream", new IrregularVerbForms("dream", "dreams/dream", "dreamt/dreamed", "dreamt/dreamed", "dreaming") },
            { "drink", new IrregularVerbForms("drink", "drinks/drink", "drank", "drunk", "drinking") },
            { "drive", new IrregularVerbForms("drive", "drives/drive", "drove", "driven", "driving") },
            { "dwell", new IrregularVerbForms("dwell", "dwells/dwell", "dwelt/dwelled", "dwelt/dwelled", "dwelling") },
            { "eat", new IrregularVerbForms("eat", "eats/eat", "ate", "eaten", "eating") },
            { "fall", new IrregularVerbForms("fall", "falls/fall", "fell", "fallen", "falling") },
            { "feed", new IrregularVerbForms("feed", "feeds/feed", "fed", "fed", "feeding") },
            { "feel", new IrregularVerbForms("feel", "feels/feel", "felt", "felt", "feeling") },
            { "fight", new IrregularVerbForms("fight", "fights/fight", "fought", "fought", "fighting") },
            { "find", new IrregularVerbForms("find", "finds/find", "found", "found", "finding") },
            { "fit", new IrregularVerbForms("fit", "fits/fit", "fit/fitted", "fit/fitted", "fitting") },
            { "flee", new IrregularVerbForms("flee", "flees/flee", "fled", "fled", "fleeing") },
            { "fling", new IrregularVerbForms("fling", "flings/fling", "flung", "flung", "flinging") },
            { "fly", new IrregularVerbForms("fly", "flies/fly", "flew", "flown", "flying") },
            { "forbear", new IrregularVerbForms("forbear", "forbears/forbear", "forbore", "forborne", "forbearing") },
            { "forbid", new IrregularVerbForms("forbid", "forbids/forbid", "forbade/forbid", "forbidden", "forbidding") },
            { "forecast", new IrregularVerbForms("forecast", "forecasts/forecast", "forecast", "forecast", "forecasting") },
            { "forego", new IrregularVerbForms("forego", "foregoes/forego", "forewent", "foregone", "foregoing") },
            { "foresee", new IrregularVerbForms("foresee", "foresees/foresee", "foresaw", "foreseen", "foreseeing") },
            { "foretell", new IrregularVerbForms("foretell", "foretells/foretell", "foretold", "foretold", "foretelling") },
            { "forget", new IrregularVerbForms("forget", "forgets/forget", "forgot", "forgotten", "forgetting") },
            { "forgive", new IrregularVerbForms("forgive", "forgives/forgive", "forgave", "forgiven", "forgiving") },
            { "forsake", new IrregularVerbForms("forsake", "forsakes/forsake", "forsook", "forsaken", "forsaking") },
            { "forswear", new IrregularVerbForms("forswear", "forswears/forswear", "forswore", "forsworn", "forswearing") },
            { "freeze", new IrregularVerbForms("freeze", "freezes/freeze", "froze", "frozen", "freezing") },
            { "gainsay", new IrregularVerbForms("gainsay", "gainsays/gainsay", "gainsaid", "gainsaid", "gainsaying") },
            { "get", new IrregularVerbForms("get", "gets/get", "got", "gotten/got", "getting") },
            { "gild", new IrregularVerbForms("gild", "gilds/gild", "gilded/gilt", "gilded/gilt", "gilding") },
            { "give", new IrregularVerbForms("give", "gives/give", "gave", "given", "giving") },
            { "go", new IrregularVerbForms("go", "goes/go", "went", "gone", "going") },
            { "grind", new IrregularVerbForms("grind", "grinds/grind", "ground", "ground", "grinding") },
            { "grow", new IrregularVerbForms("grow", "grows/grow", "grew", "grown", "growing") },
            { "hamstring", new IrregularVerbForms("hamstring", "hamstrings/hamstring", "hamstrung", "hamstrung", "hamstringing") },
            { "hang", new IrregularVerbForms("hang", "hangs/hang", "hung/hanged", "hung/hanged", "hanging") },
            { "have", new IrregularVerbForms("have", "has/have", "had", "had", "having") },
            { "hear", new IrregularVerbForms("hear", "hears/hear", "heard", "heard", "hearing") },
            { "heave", new IrregularVerbForms("heave", "heaves/heave", "heaved/hove", "heaved/hove", "heaving") },
            { "hew", new IrregularVerbForms("hew", "hews/hew", "hewed", "hewn/hewed", "hewing") },
            { "hide", new IrregularVerbForms("hide", "hides/hide", "hid", "hidden", "hiding") },
            { "hit", new IrregularVerbForms("hit", "hits/hit", "hit", "hit", "hitting") },
            { "hold", new IrregularVerbForms("hold", "holds/hold", "held", "held", "holding") },
            { "hurt", new IrregularVerbForms("hurt", "hurts/hurt", "hurt", "hurt", "hurting") },
            { "inlay", new IrregularVerbForms("inlay", "inlays/inlay", "inlaid", "inlaid", "inlaying") },
            { "input", new IrregularVerbForms("input", "inputs/input", "input/inputted", "input/inputted", "inputting") },
            { "inset", new IrregularVerbForms("inset", "insets/inset", "inset", "inset", "insetting") },
            { "interweave", new IrregularVerbForms("interweave", "interweaves/interweave", "interwove", "interwoven", "interweaving") },
            { "keep", new IrregularVerbForms("keep", "keeps/keep", "kept", "kept", "keeping") },
            { "ken", new IrregularVerbForms("ken", "kens/ken", "kenned/kent", "kenned/kent", "kenning") },
            { "kneel", new IrregularVerbForms("kneel", "kneels/kneel", "knelt/kneeled", "knelt/kneeled", "kneeling") },
            { "knit", new IrregularVerbForms("knit", "knits/knit", "knit/knitted", "knit/knitted", "knitting") },
            { "know", new IrregularVerbForms("know", "knows/know", "knew", "known", "knowing") },
            { "lade", new IrregularVerbForms("lade", "lades/lade", "laded", "laden/laded", "lading") },
            { "lay", new IrregularVerbForms("lay", "lays/lay", "laid", "laid", "laying") },
            { "lead", new IrregularVerbForms("lead", "leads/lead", "led", "led", "leading") },
            { "lean", new IrregularVerbForms("lean", "leans/lean", "leant/leaned", "leant/leaned", "leaning") },
            { "leap", new IrregularVerbForms("leap", "leaps/leap", "leapt/leaped", "leapt/leaped", "leaping") },
            { "learn", new IrregularVerbForms("learn", "learns/learn", "learnt/learned", "learnt/learned", "learning") },
            { "leave", new IrregularVerbForms("leave", "leaves/leave", "left", "left", "leaving") },
            { "lend", new IrregularVerbForms("lend", "lends/lend", "lent", "lent", "lending") },
            { "let", new IrregularVerbForms("let", "lets/let", "let", "let", "letting") },
            { "lie", new IrregularVerbForms("lie", "lies/lie", "lay", "lain", "lying") },
            { "light", new IrregularVerbForms("light", "lights/light", "lit/lighted", "lit/lighted", "lighting") },
            { "lose", new IrregularVerbForms("lose", "loses/lose", "lost", "lost", "losing") },
            { "make", new IrregularVerbForms("make", "makes/make", "made", "made", "making") },
            { "mean", new IrregularVerbForms("mean", "means/mean", "meant", "meant", "meaning") },
            { "meet", new IrregularVerbForms("meet", "meets/meet", "met", "met", "meeting") },
            { "melt", new IrregularVerbForms("melt", "melts/melt", "melted", "melted/molten", "melting") },
            { "miscast", new IrregularVerbForms("miscast", "miscasts/miscast", "miscast", "miscast", "miscasting") },
            { "misdeal", new IrregularVerbForms("misdeal", "misdeals/misdeal", "misdealt", "misdealt", "misdealing") },
            { "misgive", new IrregularVerbForms("misgive", "misgives/misgive", "misgave", "misgiven", "misgiving") },
            { "mishear", new IrregularVerbForms("mishear", "mishears/mishear", "misheard", "misheard", "mishearing") },
            { "mislay", new IrregularVerbForms("mislay", "mislays/mislay", "mislaid", "mislaid", "mislaying") },
            { "mislead", new IrregularVerbForms("mislead", "misleads/mislead", "misled", "misled", "misleading") },
            { "misread", new IrregularVerbForms("misread", "misreads/misread", "misread", "misread", "misreading") },
            { "misspell", new IrregularVerbForms("misspell", "misspells/misspell", "misspelt/misspelled", "misspelt/misspelled", "misspelling") },
            { "misspend", new IrregularVerbForms("misspend", "misspends/misspend", "misspent", "misspent", "misspending") },
            { "mistake", new IrregularVerbForms("mistake", "mistakes/mistake", "mistook", "mistaken", "mistaking") },
            { "misunderstand", new IrregularVerbForms("misunderstand", "misunderstands/misunderstand", "misunderstood", "misunderstood", "misunderstanding") },
            { "mow", new IrregularVerbForms("mow", "mows/mow", "mowed", "mown/mowed", "mowing") },
            { "offset", new IrregularVerbForms("offset", "offsets/offset", "offset", "offset", "offsetting") },
            { "outbid", new IrregularVerbForms("outbid", "outbids/outbid", "outbid", "outbid", "outbidding") },
            { "outdo", new IrregularVerbForms("outdo", "outdoes/outdo", "outdid", "outdone", "outdoing") },
            { "outfight", new IrregularVerbForms("outfight", "outfights/outfight", "outfought", "outfought", "outfighting") },
            { "outgrow", new IrregularVerbForms("outgrow", "outgrows/outgrow", "outgrew", "outgrown", "outgrowing") },
            { "output", new IrregularVerbForms("output", "outputs/output", "output/outputted", "output/outputted", "outputting") },
            { "outride", new IrregularVerbForms("outride", "outrides/outride", "outrode", "outridden", "outriding") },
            { "outrun", new IrregularVerbForms("outrun", "outruns/outrun", "outran", "outrun", "outrunning") },
            { "outsell", new IrregularVerbForms("outsell", "outsells/outsell", "outsold", "outsold", "outselling") },
            { "outshine", new IrregularVerbForms("outshine", "outshines/outshine", "outshone", "outshone", "outshining") },
            { "outshoot", new IrregularVerbForms("outshoot", "outshoots/outshoot", "outshot", "outshot", "outshooting") },
            { "outsing", new IrregularVerbForms("outsing", "outsings/outsing", "outsang", "outsung", "outsinging") },
            { "outsit", new IrregularVerbForms("outsit", "outsits/outsit", "outsat", "outsat", "outsitting") },
            { "outspeak", new IrregularVerbForms("outspeak", "outspeaks/outspeak", "outspoke", "outspoken", "outspeaking") },
            { "outspeed", new IrregularVerbForms("outspeed", "outspeeds/outspeed", "outsped", "outsped", "outspeeding") },
            { "outspend", new IrregularVerbForms("outspend", "outspends/outspend", "outspent", "outspent", "outspending") },
            { "outswear", new IrregularVerbForms("outswear", "outswears/outswear", "outswore", "outsworn", "outswearing") },
            { "outswim", new IrregularVerbForms("outswim", "outswims/outswim", "outswam", "outswum", "outswimming") },
            { "outthink", new IrregularVerbForms("outthink", "outthinks/outthink", "outthought", "outthought", "outthinking") },
            { "outthrow", new IrregularVerbForms("outthrow", "outthrows/outthrow", "outthrew", "outthrown", "outthrowing") },
            { "outwrite", new IrregularVerbForms("outwrite", "outwrites/outwrite", "outwrote", "outwritten", "outwriting") },
            { "overbear", new IrregularVerbForms("overbear", "overbears/overbear", "overbore", "overborne", "overbearing") },
            { "overbid", new IrregularVerbForms("overbid", "overbids/overbid", "overbid", "overbid", "overbidding") },
            { "overblow", new IrregularVerbForms("overblow", "overblows/overblow", "overblew", "overblown", "overblowing") },
            { "overbuild", new IrregularVerbForms("overbuild", "overbuilds/overbuild", "overbuilt", "overbuilt", "overbuilding") },
            { "overbuy", new IrregularVerbForms("overbuy", "overbuys/overbuy", "overbought", "overbought", "overbuying") },
            { "overcome", new IrregularVerbForms("overcome", "overcomes/overcome", "overcame", "overcome", "overcoming") },
            { "overdo", new IrregularVerbForms("overdo", "overdoes/overdo", "overdid", "overdone", "overdoing") },
            { "overdraw", new IrregularVerbForms("overdraw", "overdraws/overdraw", "overdrew", "overdrawn", "overdrawing") },
            { "overdrink", new IrregularVerbForms("overdrink", "overdrinks/overdrink", "overdrank", "overdrunk", "overdrinking") },
            { "overeat", new IrregularVerbForms("overeat", "overeats/overeat", "overate", "overeaten", "overeating") },
            { "overfeed", new IrregularVerbForms("overfeed", "overfeeds/overfeed", "overfed", "overfed", "overfeeding") },
            { "overhang", new IrregularVerbForms("overhang", "overhangs/overhang", "overhung", "overhung", "overhanging") },
            { "overhear", new IrregularVerbForms("overhear", "overhears/overhear", "overheard", "overheard", "overhearing") },
            { "overlay", new IrregularVerbForms("overlay", "overlays/overlay", "overlaid", "overlaid", "overlaying") },
            { "overlie", new IrregularVerbForms("overlie", "overlies/overlie", "overlay", "overlain", "overlying") },
            { "overpay", new IrregularVerbForms("overpay", "overpays/overpay", "overpaid", "overpaid", "overpaying") },
            { "override", new IrregularVerbForms("override", "overrides/override", "overrode", "overridden", "overriding") },
            { "overrun", new IrregularVerbForms("overrun", "overruns/overrun", "overran", "overrun", "overrunning") },
            { "oversee", new IrregularVerbForms("oversee", "oversees/oversee", "oversaw", "overseen", "overseeing") },
            { "oversell", new IrregularVerbForms("oversell", "oversells/oversell", "oversold", "oversold", "overselling") },
            { "overset", new IrregularVerbForms("overset", "oversets/overset", "overset", "overset", "oversetting") },
            { "overshoot", new IrregularVerbForms("overshoot", "overshoots/overshoot", "overshot", "overshot", "overshooting") },
            { "oversleep", new IrregularVerbForms("oversleep", "oversleeps/oversleep", "overslept", "overslept", "oversleeping") },
            { "overspeak", new IrregularVerbForms("overspeak", "overspeaks/overspeak", "overspoke", "overspoken", "overspeaking") },
            { "overspend", new IrregularVerbForms("overspend", "overspends/overspend", "overspent", "overspent", "overspending") },
            { "overspill", new IrregularVerbForms("overspill", "overspills/overspill", "overspilt/overspilled", "overspilt/overspilled", "overspilling") },
            { "overtake", new IrregularVerbForms("overtake", "overtakes/overtake", "overtook", "overtaken", "overtaking") },
            { "overthink", new IrregularVerbForms("overthink", "overthinks/overthink", "overthought", "overthought", "overthinking") },
            { "overthrow", new IrregularVerbForms("overthrow", "overthrows/overthrow", "overthrew", "overthrown", "overthrowing") },
            { "overwind", new IrregularVerbForms("overwind", "overwinds/overwind", "overwound", "overwound", "overwinding") },
            { "overwrite", new IrregularVerbForms("overwrite", "overwrites/overwrite", "overwrote", "overwritten", "overwriting") },
            { "partake", new IrregularVerbForms("partake", "partakes/partake", "partook", "partaken", "partaking") },
            { "pay", new IrregularVerbForms("pay", "pays/pay", "paid", "paid", "paying") },
            { "plead", new IrregularVerbForms("plead", "pleads/plead", "pleaded/pled", "pleaded/pled", "pleading") },
            { "prepay", new IrregularVerbForms("prepay", "prepays/prepay", "prepaid", "prepaid", "prepaying") },
            { "preset", new IrregularVerbForms("preset", "presets/preset", "preset", "preset", "presetting") },
            { "proofread", new IrregularVerbForms("proofread", "proofreads/proofread", "proofread", "proofread", "proofreading") },
            { "prove", new IrregularVerbForms("prove", "proves/prove", "proved", "proven/proved", "proving") },
            { "put", new IrregularVerbForms("put", "puts/put", "put", "put", "putting") },
            { "quit", new IrregularVerbForms("quit", "quits/quit", "quit", "quit", "quitting") },
            { "read", new IrregularVerbForms("read", "reads/read", "read", "read", "reading") },
            { "reawake", new IrregularVerbForms("reawake", "reawakes/reawake", "reawoke", "reawoken", "reawaking") },
            { "rebid", new IrregularVerbForms("rebid", "rebids/rebid", "rebid", "rebid", "rebidding") },
            { "rebind", new IrregularVerbForms("rebind", "rebinds/rebind", "rebound", "rebound", "rebinding") },
            { "rebroadcast", new IrregularVerbForms("rebroadcast", "rebroadcasts/rebroadcast", "rebroadcast", "rebroadcast", "rebroadcasting") },
            { "rebuild", new IrregularVerbForms("rebuild", "rebuilds/rebuild", "rebuilt", "rebuilt", "rebuilding") },
            { "recast", new IrregularVerbForms("recast", "recasts/recast", "recast", "recast", "recasting") },
            { "recut", new IrregularVerbForms("recut", "recuts/recut", "recut", "recut", "recutting") },
            { "redeal", new IrregularVerbForms("redeal", "redeals/redeal", "redealt", "redealt", "redealing") },
            { "redo", new IrregularVerbForms("redo", "redoes/redo", "redid", "redone", "redoing") },
            { "redraw", new IrregularVerbForms("redraw", "redraws/redraw", "redrew", "redrawn", "redrawing") },
            { "refit", new IrregularVerbForms("refit", "refits/refit", "refit/refitted", "refit/refitted", "refitting") },
            { "regrind", new IrregularVerbForms("regrind", "regrinds/regrind", "reground", "reground", "regrinding") },
            { "regrow", new IrregularVerbForms("regrow", "regrows/regrow", "regrew", "regrown", "regrowing") },
            { "rehang", new IrregularVerbForms("rehang", "rehangs/rehang", "rehung", "rehung", "rehanging") },
            { "rehear", new IrregularVerbForms("rehear", "rehears/rehear", "reheard", "reheard", "rehearing") },
            { "reknit", new IrregularVerbForms("reknit", "reknits/reknit", "reknit/reknitted", "reknit/reknitted", "reknitting") },
            { "relay", new IrregularVerbForms("relay", "relays/relay", "relaid", "relaid", "relaying") },
            { "relearn", new IrregularVerbForms("relearn", "relearns/relearn", "relearnt/relearned", "relearnt/relearned", "relearning") },
            { "relight", new IrregularVerbForms("relight", "relights/relight", "relit/relighted", "relit/relighted", "relighting") },
            { "remake", new IrregularVerbForms("remake", "remakes/remake", "remade", "remade", "remaking") },
            { "rend", new IrregularVerbForms("rend", "rends/rend", "rent", "rent", "rending") },
            { "repay", new IrregularVerbForms("repay", "repays/repay", "repaid", "repaid", "repaying") },
            { "reread", new IrregularVerbForms("reread", "rereads/reread", "reread", "reread", "rereading") },
            { "rerun", new IrregularVerbForms("rerun", "reruns/rerun", "reran", "rerun", "rerunning") },
            { "resell", new IrregularVerbForms("resell", "resells/resell", "resold", "resold", "reselling") },
            { "resend", new IrregularVerbForms("resend", "resends/resend", "resent", "resent", "resending") },
            { "reset", new IrregularVerbForms("reset", "resets/reset", "reset", "reset", "resetting") },
            { "resew", new IrregularVerbForms("resew", "resews/resew", "resewed", "resewn/resewed", "resewing") },
            { "retake", new IrregularVerbForms("retake", "retakes/retake", "retook", "retaken", "retaking") },
            { "reteach", new IrregularVerbForms("reteach", "reteaches/reteach", "retaught", "retaught", "reteaching") },
            { "retear", new IrregularVerbForms("retear", "retears/retear", "retore", "retorn", "retearing") },
            { "retell", new IrregularVerbForms("retell", "retells/retell", "retold", "retold", "retelling") },
            { "rethink", new IrregularVerbForms("rethink", "rethinks/rethink", "rethought", "rethought", "rethinking") },
            { "retread", new IrregularVerbForms("retread", "retreads/retread", "retread", "retread", "retreading") },
            { "retrofit", new IrregularVerbForms("retrofit", "retrofits/retrofit", "retrofit/retrofitted", "retrofit/retrofitted", "retrofitting") },
            { "reweave", new IrregularVerbForms("reweave", "reweaves/reweave", "rewove", "rewoven", "reweaving") },
            { "rewind", new IrregularVerbForms("rewind", "rewinds/rewind", "rewound", "rewound", "rewinding") },
            { "rewrite", new IrregularVerbForms("rewrite", "rewrites/rewrite", "rewrote", "rewritten", "rewriting") },
            { "rid", new IrregularVerbForms("rid", "rids/rid", "rid", "rid", "ridding") },
            { "ride", new IrregularVerbForms("ride", "rides/ride", "rode", "ridden", "riding") },
            { "ring", new IrregularVerbForms("ring", "rings/ring", "rang", "rung", "ringing") },
            { "rise", new IrregularVerbForms("rise", "rises/rise", "rose", "risen", "rising") },
            { "rive", new IrregularVerbForms("rive", "rives/rive", "rived", "riven/rived", "riving") },
            { "run", new IrregularVerbForms("run", "runs/run", "ran", "run", "running") },
            { "saw", new IrregularVerbForms("saw", "saws/saw", "sawed", "sawn/sawed", "sawing") },
            { "say", new IrregularVerbForms("say", "says/say", "said", "said", "saying") },
            { "see", new IrregularVerbForms("see", "sees/see", "saw", "seen", "seeing") },
            { "seek", new IrregularVerbForms("seek", "seeks/seek", "sought", "sought", "seeking") },
            { "sell", new IrregularVerbForms("sell", "sells/sell", "sold", "sold", "selling") },
            { "send", new IrregularVerbForms("send", "sends/send", "sent", "sent", "sending") },
            { "set", new IrregularVerbForms("set", "sets/set", "set", "set", "setting") },
            { "sew", new IrregularVerbForms("sew", "sews/sew", "sewed", "sewn/sewed", "sewing") },
            { "shake", new IrregularVerbForms("shake", "shakes/shake", "shook", "shaken", "shaking") },
            { "shave", new IrregularVerbForms("shave", "shaves/shave", "shaved", "shaven/shaved", "shaving") },
            { "shear", new IrregularVerbForms("shear", "shears/shear", "sheared", "shorn/sheared", "shearing") },
            { "shed", new IrregularVerbForms("shed", "sheds/shed", "shed", "shed", "shedding") },
            { "shine", new IrregularVerbForms("shine", "shines/shine", "shone/shined", "shone/shined", "shining") },
            { "shit", new IrregularVerbForms("shit", "shits/shit", "shit/shat", "shit/shat", "shitting") },
            { "shoe", new IrregularVerbForms("shoe", "shoes/shoe", "shod", "shod", "shoeing") },
            { "shoot", new IrregularVerbForms("shoot", "shoots/shoot", "shot", "shot", "shooting") },
            { "show", new IrregularVerbForms("show", "shows/show", "showed", "shown/showed", "showing") },
            { "shred", new IrregularVerbForms("shred", "shreds/shred", "shred/shredded", "shred/shredded", "shredding") },
            { "shrink", new IrregularVerbForms("shrink", "shrinks/shrink", "shrank/shrunk", "shrunk", "shrinking") },
            { "shrive", new IrregularVerbForms("shrive", "shrives/shrive", "shrove/shrived", "shriven/shrived", "shriving") },
            { "shut", new IrregularVerbForms("shut", "shuts/shut", "shut", "shut", "shutting") },
            { "sing", new IrregularVerbForms("sing", "sings/sing", "sang", "sung", "singing") },
            { "sink", new IrregularVerbForms("sink", "sinks/sink", "sank/sunk", "sunk", "sinking") },
            { "sit", new IrregularVerbForms("sit", "sits/sit", "sat", "sat", "sitting") },
            { "slay", new IrregularVerbForms("slay", "slays/slay", "slew", "slain", "slaying") },
            { "sleep", new IrregularVerbForms("sleep", "sleeps/sleep", "slept", "slept", "sleeping") },
            { "slide", new IrregularVerbForms("slide", "slides/slide", "slid", "slid", "sliding") },
            { "sling", new IrregularVerbForms("sling", "slings/sling", "slung", "slung", "slinging") },
            { "slink", new IrregularVerbForms("slink", "slinks/slink", "slunk", "slunk", "slinking") },
            { "slit", new IrregularVerbForms("slit", "slits/slit", "slit", "slit", "slitting") },
            { "smell", new IrregularVerbForms("smell", "smells/smell", "smelt/smelled", "smelt/smelled", "smelling") },
            { "smite", new IrregularVerbForms("smite", "smites/smite", "smote", "smitten", "smiting") },
            { "sneak", new IrregularVerbForms("sneak", "sneaks/sneak", "snuck/sneaked", "snuck/sneaked", "sneaking") },
            { "sow", new IrregularVerbForms("sow", "sows/sow", "sowed", "sown/sowed", "sowing") },
            { "speak", new IrregularVerbForms("speak", "speaks/speak", "spoke", "spoken", "speaking") },
            { "speed", new IrregularVerbForms("speed", "speeds/speed", "sped/speeded", "sped/speeded", "speeding") },
            { "spell", new IrregularVerbForms("spell", "spells/spell", "spelt/spelled", "spelt/spelled", "spelling") },
            { "spend", new IrregularVerbForms("spend", "spends/spend", "spent", "spent", "spending") },
            { "spill", new IrregularVerbForms("spill", "spills/spill", "spilt/spilled", "spilt/spilled", "spilling") },
            { "spin", new IrregularVerbForms("spin", "spins/spin", "spun", "spun", "spinning") },
            { "spit", new IrregularVerbForms("spit", "spits/spit", "spat/spit", "spat/spit", "spitting") },
            { "split", new IrregularVerbForms("split", "splits/split", "split", "split", "splitting") },
            { "spoil", new IrregularVerbForms("spoil", "spoils/spoil", "spoilt/spoiled", "spoilt/spoiled", "spoiling") },
            { "spoon-feed", new IrregularVerbForms("spoon-feed", "spoon-feeds/spoon-feed", "spoon-fed", "spoon-fed", "spoon-feeding") },
            { "spread", new IrregularVerbForms("spread", "spreads/spread", "spread", "spread", "spreading") },
            { "spring", new IrregularVerbForms("spring", "springs/spring", "sprang/sprung", "sprung", "springing") },
            { "stand", new IrregularVerbForms("stand", "stands/stand", "stood", "stood", "standing") },
            { "stave", new IrregularVerbForms("stave", "staves/stave", "stove/staved", "stove/staved", "staving") },
            { "steal", new IrregularVerbForms("steal", "steals/steal", "stole", "stolen", "stealing") },
            { "stick", new IrregularVerbForms("stick", "sticks/stick", "stuck", "stuck", "sticking") },
            { "sting", new IrregularVerbForms("sting", "stings/sting", "stung", "stung", "stinging") },
            { "stink", new IrregularVerbForms("stink", "stinks/stink", "stank/stunk", "stunk", "stinking") },
            { "strew", new IrregularVerbForms("strew", "strews/strew", "strewed", "strewn/strewed", "strewing") },
            { "stride", new IrregularVerbForms("stride", "strides/stride", "strode", "stridden", "striding") },
            { "strike", new IrregularVerbForms("strike", "strikes/strike", "struck", "struck/stricken", "striking") },
            { "string", new IrregularVerbForms("string", "strings/string", "strung", "strung", "stringing") },
            { "strive", new IrregularVerbForms("strive", "strives/strive", "strove/strived", "striven/strived", "striving") },
            { "sublet", new IrregularVerbForms("sublet", "sublets/sublet", "sublet", "sublet", "subletting") },
            { "swear", new IrregularVerbForms("swear", "swears/swear", "swore", "sworn", "swearing") },
            { "sweat", new IrregularVerbForms("sweat", "sweats/sweat", "sweat/sweated", "sweat/sweated", "sweating") },
            { "sweep", new IrregularVerbForms("sweep", "sweeps/sweep", "swept", "swept", "sweeping") },
            { "swell", new IrregularVerbForms("swell", "swells/swell", "swelled", "swollen/swelled", "swelling") },
            { "swim", new IrregularVerbForms("swim", "swims/swim", "swam", "swum", "swimming") },
            { "swing", new IrregularVerbForms("swing", "swings/swing", "swung", "swung", "swinging") },
            { "take", new IrregularVerbForms("take", "takes/take", "took", "taken", "taking") },
            { "teach", new IrregularVerbForms("teach", "teaches/teach", "taught", "taught", "teaching") },
            { "tear", new IrregularVerbForms("tear", "tears/tear", "tore", "torn", "tearing") },
            { "tell", new IrregularVerbForms("tell", "tells/tell", "told", "told", "telling") },
            { "think", new IrregularVerbForms("think", "thinks/think", "thought", "thought", "thinking") },
            { "thrive", new IrregularVerbForms("thrive", "thrives/thrive", "throve/thrived", "thriven/thrived", "thriving") },
            { "throw", new IrregularVerbForms("throw", "throws/throw", "threw", "thrown", "throwing") },
            { "thrust", new IrregularVerbForms("thrust", "thrusts/thrust", "thrust", "thrust", "thrusting") },
            { "tread", new IrregularVerbForms("tread", "treads/tread", "trod", "trodden/trod", "treading") },
            { "typecast", new IrregularVerbForms("typecast", "typecasts/typecast", "typecast", "typecast", "typecasting") },
            { "typeset", new IrregularVerbForms("typeset", "typesets/typeset", "typeset", "typeset", "typesetting") },
            { "typewrite", new IrregularVerbForms("typewrite", "typewrites/typewrite", "typewrote", "typewritten", "typewriting") },
            { "unbear", new IrregularVerbForms("unbear", "unbears/unbear", "unbore", "unborne", "unbearing") },
            { "unbend", new IrregularVerbForms("unbend", "unbends/unbend", "unbent", "unbent", "unbending") },
            { "unbind", new IrregularVerbForms("unbind", "unbinds/unbind", "unbound", "unbound", "unbinding") },
            { "unbuild", new IrregularVerbForms("unbuild", "unbuilds/unbuild", "unbuilt", "unbuilt", "unbuilding") },
            { "unclothe", new IrregularVerbForms("unclothe", "unclothes/unclothe", "unclothed/unclad", "unclothed/unclad", "unclothing") },
            { "underbid", new IrregularVerbForms("underbid", "underbids/underbid", "underbid", "underbid", "underbidding") },
            { "undercut", new IrregularVerbForms("undercut", "undercuts/undercut", "undercut", "undercut", "undercutting") },
            { "underfeed", new IrregularVerbForms("underfeed", "underfeeds/underfeed", "underfed", "underfed", "underfeeding") },
            { "undergo", new IrregularVerbForms("undergo", "undergoes/undergo", "underwent", "undergone", "undergoing") },
            { "underlay", new IrregularVerbForms("underlay", "underlays/underlay", "underlaid", "underlaid", "underlaying") },
            { "underlet", new IrregularVerbForms("underlet", "underlets/underlet", "underlet", "underlet", "underletting") },
            { "underlie", new IrregularVerbForms("underlie", "underlies/underlie", "underlay", "underlain", "underlying") },
            { "underpay", new IrregularVerbForms("underpay", "underpays/underpay", "underpaid", "underpaid", "underpaying") },
            { "underrun", new IrregularVerbForms("underrun", "underruns/underrun", "underran", "underrun", "underrunning") },
            { "undersell", new IrregularVerbForms("undersell", "undersells/undersell", "undersold", "undersold", "underselling") },
            { "undershoot", new IrregularVerbForms("undershoot", "undershoots/undershoot", "undershot", "undershot", "undershooting") },
            { "underspend", new IrregularVerbForms("underspend", "underspends/underspend", "underspent", "underspent", "underspending") },
            { "understand", new IrregularVerbForms("understand", "understands/understand", "understood", "understood", "understanding") },
            { "undertake", new IrregularVerbForms("undertake", "undertakes/undertake", "undertook", "undertaken", "undertaking") },
            { "underwrite", new IrregularVerbForms("underwrite", "underwrites/underwrite", "underwrote", "underwritten", "underwriting") },
            { "undo", new IrregularVerbForms("undo", "undoes/undo", "undid", "undone", "undoing") },
            { "undraw", new IrregularVerbForms("undraw", "undraws/undraw", "undrew", "undrawn", "undrawing") },
            { "unfreeze", new IrregularVerbForms("unfreeze", "unfreezes/unfreeze", "unfroze", "unfrozen", "unfreezing") },
            { "unhang", new IrregularVerbForms("unhang", "unhangs/unhang", "unhung", "unhung", "unhanging") },
            { "unhide", new IrregularVerbForms("unhide", "unhides/unhide", "unhid", "unhidden", "unhiding") },
            { "unknit", new IrregularVerbForms("unknit", "unknits/unknit", "unknit/unknitted", "unknit/unknitted", "unknitting") },
            { "unlade", new IrregularVerbForms("unlade", "unlades/unlade", "unladed", "unladen/unladed", "unlading") },
            { "unlay", new IrregularVerbForms("unlay", "unlays/unlay", "unlaid", "unlaid", "unlaying") },
            { "unlearn", new IrregularVerbForms("unlearn", "unlearns/unlearn", "unlearnt/unlearned", "unlearnt/unlearned", "unlearning") },
            { "unmake", new IrregularVerbForms("unmake", "unmakes/unmake", "unmade", "unmade", "unmaking") },
            { "unreeve", new IrregularVerbForms("unreeve", "unreeves/unreeve", "unrove/unreeved", "unrove/unreeved", "unreeving") },
            { "unsay", new IrregularVerbForms("unsay", "unsays/unsay", "unsaid", "unsaid", "unsaying") },
            { "unsew", new IrregularVerbForms("unsew", "unsews/unsew", "unsewed", "unsewn/unsewed", "unsewing") },
            { "unsling", new IrregularVerbForms("unsling", "unslings/unsling", "unslung", "unslung", "unslinging") },
            { "unspin", new IrregularVerbForms("unspin", "unspins/unspin", "unspun", "unspun", "unspinning") },
            { "unstick", new IrregularVerbForms("unstick", "unsticks/unstick", "unstuck", "unstuck", "unsticking") },
            { "unstring", new IrregularVerbForms("unstring", "unstrings/unstring", "unstrung", "unstrung", "unstringing") },
            { "unswear", new IrregularVerbForms("unswear", "unswears/unswear", "unswore", "unsworn", "unswearing") },
            { "unteach", new IrregularVerbForms("unteach", "unteaches/unteach", "untaught", "untaught", "unteaching") },
            { "unthink", new IrregularVerbForms("unthink", "unthinks/unthink", "unthought", "unthought", "unthinking") },
            { "untread", new IrregularVerbForms("untread", "untreads/untread", "untrod", "untrodden", "untreading") },
            { "unweave", new IrregularVerbForms("unweave", "unweaves/unweave", "unwove", "unwoven", "unweaving") },
            { "unwind", new IrregularVerbForms("unwind", "unwinds/unwind", "unwound", "unwound", "unwinding") },
            { "unwrite", new IrregularVerbForms("unwrite", "unwrites/unwrite", "unwrote", "unwritten", "unwriting") },
            { "uphold", new IrregularVerbForms("uphold", "upholds/uphold", "upheld", "upheld", "upholding") },
            { "upset", new IrregularVerbForms("upset", "upsets/upset", "upset", "upset", "upsetting") },
            { "wake", new IrregularVerbForms("wake", "wakes/wake", "woke/waked", "woken/waked", "waking") },
            { "waylay", new IrregularVerbForms("waylay", "waylays/waylay", "waylaid", "waylaid", "waylaying") },
            { "wear", new IrregularVerbForms("wear", "wears/wear", "wore", "worn", "wearing") },
            { "weave", new IrregularVerbForms("weave", "weaves/weave", "wove", "woven", "weaving") },
            { "wed", new IrregularVerbForms("wed", "weds/wed", "wed/wedded", "wed/wedded", "wedding") },
            { "weep", new IrregularVerbForms("weep", "weeps/weep", "wept", "wept", "weeping") },
            { "wet", new IrregularVerbForms("wet", "wets/wet", "wet/wetted", "wet/wetted", "wetting") },
            { "win", new IrregularVerbForms("win", "wins/win", "won", "won", "winning") },
            { "wind", new IrregularVerbForms("wind", "winds/wind", "wound", "wound", "winding") },
            { "withdraw", new IrregularVerbForms("withdraw", "withdraws/withdraw", "withdrew", "withdrawn", "withdrawing") },
            { "withhold", new IrregularVerbForms("withhold", "withholds/withhold", "withheld", "withheld", "withholding") },
            { "withstand", new IrregularVerbForms("withstand", "withstands/withstand", "withstood", "withstood", "withstanding") },
            { "wring", new IrregularVerbForms("wring", "wrings/wring", "wrung", "wrung", "wringing") },
            { "write", new IrregularVerbForms("write", "writes/write", "wrote", "written", "writing") },
        };

        /// <summary>
        /// The five stored strings of one irregular verb. Present must contain a "/", because
        /// ConjugatePresentSimple reads index 1 of its split for every person except third
        /// singular. Past and PastParticiple may hold one form or several joined by "/".
        /// PresentParticiple is always used unsplit.
        /// </summary>
        private class IrregularVerbForms
        {
            /// <summary>
            /// Only compared for exact equality in IsFormOfIrregularVerb; conjugation never reads
            /// it, because the verb passed in is already the dictionary key.
            /// </summary>
            public string Infinitive { get; set; }
            public string Present { get; set; }
            /// <summary>
            /// Alternatives joined by "/"; conjugation uses index 0, while recognition accepts any
            /// of them.
            /// </summary>
            public string Past { get; set; }
            public string PastParticiple { get; set; }
            /// <summary>
            /// Read whole by GetPresentParticiple and by the EndsWith test in
            /// IsFormOfIrregularVerb.
            /// </summary>
            public string PresentParticiple { get; set; }

            /// <summary>
            /// Stores the arguments in table order: infinitive, present pair, past, past
            /// participle, present participle. Nothing is validated, so a malformed string shows up
            /// later, when a conjugation or lookup splits it.
            /// </summary>
            public IrregularVerbForms(string infinitive, string present, string past, string pastParticiple, string presentParticiple)
            {
                Infinitive = infinitive;
                Present = present;
                Past = past;
                PastParticiple = pastParticiple;
                PresentParticiple = presentParticiple;
            }
        }
        /// <summary>
        /// These overrides hand the base class the static sets, so every instance returns the same
        /// shared objects.
        /// </summary>
        protected override HashSet<string> ValidMoods => _validMoods;

        protected override HashSet<string> ValidTenses => _validTenses;

        protected override HashSet<MoodAndTense> ValidMoodsAndTenses => _validMoodsAndTenses;

        /// <summary>
        /// Returns the shared static set itself rather than a copy; a caller that adds or removes
        /// entries changes it for every instance and every later call.
        /// </summary>
        public override HashSet<MoodAndTense> GetValidMoodsAndTenses()
        {
            return ValidMoodsAndTenses;
        }
        /// <summary>
        /// Builds a new pair on each call. Passed to ConjugateVerb, it selects the present branch
        /// of ConjugateInfinitive, so "walk" comes back as "to walk".
        /// </summary>
        public override MoodAndTense GetDefaultMoodAndTense()
        {
            return new MoodAndTense("Infinitive", "Present");
        }


        /// <summary>
        /// Unpacks the pair and forwards to the string overload, so both entry points share the
        /// same normalization, validation and dispatch.
        /// </summary>
        public override string ConjugateVerb(string infinitiveVerb, MoodAndTense moodAndTense, Shared.Enums.Persona? persona = null, Matrix.Shared.Enums.GrammarGender gender = Matrix.Shared.Enums.GrammarGender.MaleGender)
        {
            return ConjugateVerb(infinitiveVerb, moodAndTense.Mood, moodAndTense.Tense, persona, gender);
        }

        /// <summary>
        /// Main entry point for string mood and tense. A multi-word verb is split at its first
        /// space: only the first word is conjugated and the rest is appended unchanged. Example:
        /// "To give up" with indicative, "present continuous" and ThirdSingular is reduced to
        /// "give" plus " up", ConjugatePresentContinuous yields "is giving", and "is giving up" is
        /// returned.
        /// </summary>
        public override string ConjugateVerb(string infinitiveVerb, string mood, string tense, Shared.Enums.Persona? persona = null, Matrix.Shared.Enums.GrammarGender gender = Matrix.Shared.Enums.GrammarGender.MaleGender)
        {
            // Null, empty or whitespace-only verbs stop here, before mood or tense are looked at.
            if (string.IsNullOrWhiteSpace(infinitiveVerb))
                return ToDisplayWhenNotConjugatable;
            // Remove "to " from the start if present
            infinitiveVerb = infinitiveVerb.ToLower().Trim();
            // Tested after lowercasing and trimming, so "To Walk " also loses its prefix. Only one
            // leading "to " is removed.
            if (infinitiveVerb.StartsWith("to "))
                infinitiveVerb = infinitiveVerb.Substring(3);

            // Everything from the first space on, including that space, is kept aside so it can be
            // re-attached verbatim after conjugation; with no space the suffix stays empty and the
            // whole input is the verb.
            string additionalVerbText = "";
            int firstSpaceIndex = infinitiveVerb.IndexOf(' ');
            if (firstSpaceIndex >= 0)
            {
                // The suffix keeps its leading space, so re-attaching it at the end needs no
                // separator.
                additionalVerbText = infinitiveVerb.Substring(firstSpaceIndex);
                infinitiveVerb = infinitiveVerb.Substring(0, firstSpaceIndex);
            }

            // An unknown mood returns a fixed message, without the suffix kept aside above. Mood
            // and tense must be non-null, since ToLower is called on them here.
            if (!ValidMoods.Contains(mood.ToLower()))
                return "Invalid mood.";
            // The tense is validated on its own, not against the mood, so passing this check does
            // not mean the selected helper has a branch for it.
            if (!ValidTenses.Contains(tense.ToLower()))
                return "Invalid tense.";

            string conjugatedVerb = "";
            // Lowercased so the switch below and each helper's own tense switch can match
            // lowercase literals.
            mood = mood.ToLower();
            tense = tense.ToLower();

            // Each mood routes to one helper. The imperative helper receives no tense, so every
            // listed tense gives the same bare verb for it; the infinitive, participle and gerund
            // helpers receive no persona.
            switch (mood)
            {
                case "indicative":
                    conjugatedVerb = ConjugateIndicative(infinitiveVerb, tense, persona);
                    break;
                case "subjunctive":
                    conjugatedVerb = ConjugateSubjunctive(infinitiveVerb, tense, persona);
                    break;
                case "conditional":
                    conjugatedVerb = ConjugateConditional(infinitiveVerb, tense, persona);
                    break;
                case "imperative":
                    conjugatedVerb = ConjugateImperative(infinitiveVerb, persona);
                    break;
                case "infinitive":
                    conjugatedVerb = ConjugateInfinitive(infinitiveVerb, tense);
                    break;
                case "participle":
                    conjugatedVerb = ConjugateParticiple(infinitiveVerb, tense);
                    break;
                case "gerund":
                    conjugatedVerb = ConjugateGerund(infinitiveVerb, tense);
                    break;
                default:
                    conjugatedVerb = "Mood not handled.";
                    break;
            }

            // The kept suffix is appended to whatever the helper returned, including
            // ToDisplayWhenNotConjugatable when that helper had no branch for the tense.
            return conjugatedVerb + additionalVerbText;
        }
        /// <summary>
        /// Recovers a base verb in two stages: first a scan of the irregular table against the
        /// whole lowercased phrase, then suffix stripping on the last word only. When neither stage
        /// applies, the lowercased, trimmed input is returned as it stands, with any leading words
        /// still attached.
        /// </summary>
        public override string GetInfinitiveFromConjugatedVerb(string conjugatedVerb)
        {
            // Blank input returns the base class's placeholder string rather than an empty result.
            if (string.IsNullOrWhiteSpace(conjugatedVerb))
                return ToDisplayWhenNotConjugatable;

            // Lowercasing matters because IsFormOfIrregularVerb uses exact ordinal string
            // comparisons, which would miss "Went" against "went".
            conjugatedVerb = conjugatedVerb.ToLower().Trim();

            // Split the conjugatedVerb into parts
            string[] parts = conjugatedVerb.Split(' ');

            // Get the last part (the verb part ignoring helping verbs or auxiliary verbs)
            string mainVerbPart = parts.Last();

            // Check if it's a known irregular verb form
            foreach (var irregularVerb in IrregularVerbs)
            {
                // The whole phrase, not just its last word, is tested, so auxiliary phrases can
                // match through the participle checks. Example: "has been" fails the infinitive
                // and list checks for the "be" entry but ends with " been", so "be" is returned.
                if (IsFormOfIrregularVerb(conjugatedVerb, irregularVerb.Value))
                {
                    // Returns the dictionary key, so this branch always yields an infinitive
                    // spelled as in the table.
                    return irregularVerb.Key;
                }
            }

            // Remove commons suffixes for regular verbs
            if (mainVerbPart.EndsWith("ing"))
            {
                // Strips "ing". A doubled final consonant is then reduced to one letter.
                string baseVerb = mainVerbPart.Substring(0, mainVerbPart.Length - 3);

                // Undo the doubling if it exists
                if (baseVerb.Length > 1 && baseVerb[baseVerb.Length - 1] == baseVerb[baseVerb.Length - 2] && IsConsonant(baseVerb[baseVerb.Length - 1]))
                {
                    // Drops one of two identical trailing consonants: "stopping" loses "ing" to
                    // give "stopp", then becomes "stop". A single final consonant, as in "walking"
                    // to "walk", is left alone.
                    baseVerb = baseVerb.Substring(0, baseVerb.Length - 1);
                }

                return baseVerb;
            }

            // Reached when no irregular entry matched and the last word does not end in "ing".
            // Example: "planned" drops "ed" to "plann", then the doubled "n" is reduced, giving
            // "plan"; "walked" simply becomes "walk".
            if (mainVerbPart.EndsWith("ed"))
            {
                // The doubling check below is guarded by the Length test, so a one-letter stem
                // never indexes before its start.
                string baseVerb = mainVerbPart.Substring(0, mainVerbPart.Length - 2);

                // Undo the doubling if it exists
                if (baseVerb.Length > 1 && baseVerb[baseVerb.Length - 1] == baseVerb[baseVerb.Length - 2] && IsConsonant(baseVerb[baseVerb.Length - 1]))
                {
                    baseVerb = baseVerb.Substring(0, baseVerb.Length - 1);
                }

                return baseVerb;
            }

            // Third-person-singular forms, most specific ending first: "ies" is tested before
            // "es", which is tested before a bare "s".
            if (mainVerbPart.EndsWith("s"))
            {
                if (mainVerbPart.EndsWith("ies"))
                {
                    // "carries" becomes "carry". This runs before the "es" test so the "i" is
                    // turned back into "y" rather than kept.
                    return mainVerbPart.Substring(0, mainVerbPart.Length - 3) + "y";
                }

                if (mainVerbPart.EndsWith("es"))
                {
                    string baseVerb = mainVerbPart.Substring(0, mainVerbPart.Length - 2);
                    // Strips "es" only after the sibilant stems that AddThirdPersonS also extends
                    // with "es". "watches" gives "watch", while "likes" fails this test and falls
                    // through to lose only its "s", giving "like".
                    if (baseVerb.EndsWith("s") || baseVerb.EndsWith("x") || baseVerb.EndsWith("z") || baseVerb.EndsWith("ch") || baseVerb.EndsWith("sh"))
                        return baseVerb;
                }

                // Any other word ending in "s" loses only that final letter: "walks" gives "walk".
                return mainVerbPart.Substring(0, mainVerbPart.Length - 1);
            }

            // If no changes matched, assume it's the base form already
            return conjugatedVerb;
        }
        /// <summary>
        /// Finds the verb at the end of a free-text phrase by word shape alone. A last word that
        /// looks like a verb is returned by itself; otherwise a likely verb followed by a particle
        /// is returned as a two-word pair, and anything else yields ToDisplayWhenNotConjugatable.
        /// Returned words keep the casing they had in the input.
        /// </summary>
        public override string ExtractVerbAtEndOfPhrase(string phrase)
        {
            if (string.IsNullOrWhiteSpace(phrase))
                return ToDisplayWhenNotConjugatable;

            // Trim the phrase to remove any extra whitespace
            string trimmedPhrase = phrase.Trim();

            // Split the phrase into words
            string[] words = trimmedPhrase.Split(new[] { ' ' });

            // Create a list to store valid words
            List<string> validWords = new List<string>();

            // Filter out empty strings from the split result
            foreach (string word in words)
            {
                // Splitting on single spaces leaves empty entries wherever spaces repeat; they are
                // dropped so the last entry is real text. Tabs are not separators and stay inside
                // words.
                if (!string.IsNullOrEmpty(word))
                {
                    validWords.Add(word);
                }
            }

            // Check if we have any valid words
            if (validWords.Count == 0)
                return ToDisplayWhenNotConjugatable;

            // Get the last word
            string lastWord = validWords[validWords.Count - 1];

            // Remove any trailing punctuation
            lastWord = System.Text.RegularExpressions.Regex.Replace(lastWord, @"[.,!?;:]$", "");

            // Check if the last word could be a verb based on common verb endings and patterns
            if (IsLikelyVerb(lastWord))
            {
                return lastWord;
            }

            // If there's more than one word, check if the last two words form a verb + particle
            if (validWords.Count >= 2)
            {
                string secondLastWord = validWords[validWords.Count - 2];
                // Only reached when the last word failed IsLikelyVerb. Example: "they set off":
                // "off" has none of the verb endings, "set" is an irregular key and "off" is a
                // particle, so "set off" is returned. A particle that itself passes IsLikelyVerb,
                // such as "out" with its final "t", is returned alone by the earlier check.
                if (IsLikelyVerb(secondLastWord) && IsParticle(lastWord))
                {
                    return secondLastWord + " " + lastWord;
                }
            }

            // Single words that do not look like verbs, and word pairs that do not fit the
            // verb-plus-particle shape, end here.
            return ToDisplayWhenNotConjugatable;
        }
        /// <summary>
        /// Dispatches the indicative tenses. The irregular flag is computed once here and passed
        /// down, so the tense helpers read the table only when this lookup succeeded.
        /// </summary>
        private string ConjugateIndicative(string verb, string tense, Shared.Enums.Persona? persona)
        {
            // The table ignores case, and ConjugateVerb has already lowercased the verb.
            bool isIrregular = IrregularVerbs.ContainsKey(verb);

            // The tense is already lowercase on the ConjugateVerb path. The default covers listed
            // tenses that have no indicative form here, such as plain "perfect".
            switch (tense.ToLower())
            {
                case "present":
                    return ConjugatePresentSimple(verb, persona, isIrregular);
                case "past":
                    return ConjugatePastSimple(verb, persona, isIrregular);
                case "future":
                    return ConjugateFutureSimple(verb, persona);
                case "present perfect":
                    return ConjugatePresentPerfect(verb, persona, isIrregular);
                case "past perfect":
                    return ConjugatePastPerfect(verb, persona, isIrregular);
                case "future perfect":
                    return ConjugateFuturePerfect(verb, persona, isIrregular);
                case "present continuous":
                    return ConjugatePresentContinuous(verb, persona, isIrregular);
                case "past continuous":
                    return ConjugatePastContinuous(verb, persona, isIrregular);
                case "future continuous":
                    return ConjugateFutureContinuous(verb, persona, isIrregular);
                case "present perfect continuous":
                    return ConjugatePresentPerfectContinuous(verb, persona, isIrregular);
                case "past perfect continuous":
                    return ConjugatePastPerfectContinuous(verb, persona, isIrregular);
                case "future perfect continuous":
                    return ConjugateFuturePerfectContinuous(verb, persona, isIrregular);
                default:
                    return ToDisplayWhenNotConjugatable;
            }
        }

        /// <summary>
        /// Simple present. A null persona gives the bare verb for every verb, "be" included.
        /// Otherwise "be" is settled by its own switch, other irregular verbs by the Present pair
        /// in the table, and regular verbs gain an ending from AddThirdPersonS for third singular
        /// only.
        /// </summary>
        private string ConjugatePresentSimple(string verb, Shared.Enums.Persona? persona, bool isIrregular)
        {
            if (persona == null) return GetBaseForm(verb);

            // Handle irregular "to be" verb
            if (verb == "be")
            {
                // Covers the six listed persons. A persona outside these cases falls through to
                // the table lookup below, where the split of "am/is/are" gives "is" at index 1.
                switch (persona.Value)
                {
                    case Shared.Enums.Persona.FirstSingular:
                        return "am";
                    case Shared.Enums.Persona.SecondSingular:
                    case Shared.Enums.Persona.FirstPlural:
                    case Shared.Enums.Persona.SecondPlural:
                    case Shared.Enums.Persona.ThirdPlural:
                        return "are";
                    case Shared.Enums.Persona.ThirdSingular:
                        return "is";
                }
            }

            // Handle other irregular verbs
            if (isIrregular && IrregularVerbs.TryGetValue(verb, out var irregularVerb))
            {
                // Example: "go" stores "goes/go", so ThirdSingular gets "goes" and every other
                // person gets "go". A Present string without a "/" would make forms[1] throw
                // IndexOutOfRangeException for persons other than third singular.
                string[] forms = irregularVerb.Present.Split('/');
                return persona == Shared.Enums.Persona.ThirdSingular ? forms[0] : forms[1];
            }

            // Regular verbs
            if (persona == Shared.Enums.Persona.ThirdSingular)
            {
                // "carry" becomes "carries", "watch" becomes "watches" and "walk" becomes "walks".
                return AddThirdPersonS(verb);
            }

            return verb;
        }

        /// <summary>
        /// Simple past. "be" is the only verb whose result depends on the persona; for every other
        /// verb the persona is not read.
        /// </summary>
        private string ConjugatePastSimple(string verb, Shared.Enums.Persona? persona, bool isIrregular)
        {
            // Handle irregular "to be"
            if (verb == "be")
            {
                // Without a persona both alternatives are returned together as "was/were".
                if (persona == null)
                {
                    return "was/were";
                }
                else
                {
                    // First and third singular get "was"; any other persona value, including one
                    // not named in this switch, gets "were".
                    return persona switch
                    {
                        Shared.Enums.Persona.FirstSingular or Shared.Enums.Persona.ThirdSingular => "was",
                        _ => "were"
                    };
                }
            }

            if (isIrregular && IrregularVerbs.TryGetValue(verb, out var irregularVerb))
            {
                // Only the first alternative is produced: "dream", stored as "dreamt/dreamed",
                // yields "dreamt".
                return irregularVerb.Past.Split('/')[0];
            }

            // Regular past by spelling rules: "bake" to "baked", "carry" to "carried", "stop" to
            // "stopped".
            return AddEd(verb);
        }

        /// <summary>
        /// "will" plus the unchanged verb for every persona; "be" gives "will be".
        /// </summary>
        private string ConjugateFutureSimple(string verb, Shared.Enums.Persona? persona)
        {
            return $"will {verb}";
        }

        private string ConjugatePresentPerfect(string verb, Shared.Enums.Persona? persona, bool isIrregular)
        {
            // "has" only for ThirdSingular; a null persona compares unequal and gets "have".
            // Example: "go" with ThirdSingular gives "has gone".
            string auxiliary = persona == Shared.Enums.Persona.ThirdSingular ? "has" : "have";
            string participle = GetPastParticiple(verb, isIrregular);
            return $"{auxiliary} {participle}";
        }

        /// <summary>
        /// "had" is the same for all persons, so the persona does not affect the result.
        /// </summary>
        private string ConjugatePastPerfect(string verb, Shared.Enums.Persona? persona, bool isIrregular)
        {
            string participle = GetPastParticiple(verb, isIrregular);
            return $"had {participle}";
        }

        private string ConjugateFuturePerfect(string verb, Shared.Enums.Persona? persona, bool isIrregular)
        {
            string participle = GetPastParticiple(verb, isIrregular);
            // Example: "write" gives "will have written" from the table's past participle.
            return $"will have {participle}";
        }

        /// <summary>
        /// Reuses ConjugatePresentSimple so the auxiliary agrees with the persona: FirstSingular
        /// and "run" give "am running". The flag passed for "be" is irrelevant, because "be" is
        /// handled by its own switch. With a null persona that call returns the bare "be", giving
        /// "be running".
        /// </summary>
        private string ConjugatePresentContinuous(string verb, Shared.Enums.Persona? persona, bool isIrregular)
        {
            string auxiliary = ConjugatePresentSimple("be", persona, true);
            string participle = GetPresentParticiple(verb, isIrregular);
            return $"{auxiliary} {participle}";
        }

        private string ConjugatePastContinuous(string verb, Shared.Enums.Persona? persona, bool isIrregular)
        {
            // The auxiliary comes from ConjugatePastSimple: "was" or "were" by persona, or the
            // combined "was/were" when the persona is null, as in "was/were reading".
            string auxiliary = ConjugatePastSimple("be", persona, true);
            string participle = GetPresentParticiple(verb, isIrregular);
            return $"{auxiliary} {participle}";
        }

        private string ConjugateFutureContinuous(string verb, Shared.Enums.Persona? persona, bool isIrregular)
        {
            // Example: "swim" gives "will be swimming", using the table's present participle.
            string participle = GetPresentParticiple(verb, isIrregular);
            return $"will be {participle}";
        }

        private string ConjugatePresentPerfectContinuous(string verb, Shared.Enums.Persona? persona, bool isIrregular)
        {
            // Same has/have choice as the present perfect, followed by "been" and the -ing form:
            // "wait" with ThirdSingular gives "has been waiting".
            string auxiliary = persona == Shared.Enums.Persona.ThirdSingular ? "has" : "have";
            string participle = GetPresentParticiple(verb, isIrregular);
            return $"{auxiliary} been {participle}";
        }

        private string ConjugatePastPerfectContinuous(string verb, Shared.Enums.Persona? persona, bool isIrregular)
        {
            // The persona does not change "had been".
            string participle = GetPresentParticiple(verb, isIrregular);
            return $"had been {participle}";
        }

        private string ConjugateFuturePerfectContinuous(string verb, Shared.Enums.Persona? persona, bool isIrregular)
        {
            // Example: "work" gives "will have been working" for every persona.
            string participle = GetPresentParticiple(verb, isIrregular);
            return $"will have been {participle}";
        }

        /// <summary>
        /// The subjunctive supports three tenses. Present returns the bare verb for every person,
        /// so "be" stays "be".
        /// </summary>
        private string ConjugateSubjunctive(string verb, string tense, Shared.Enums.Persona? persona)
        {
            switch (tense.ToLower())
            {
                case "present":
                    return verb;
                case "past":
                    // "be" takes "were" for every person here, whereas the indicative past gives
                    // "was" to first and third singular.
                    if (verb == "be")
                        return "were";
                    // Other verbs share the indicative simple past; "go" gives "went".
                    return ConjugatePastSimple(verb, persona, IrregularVerbs.ContainsKey(verb));
                case "past perfect":
                    // Example: "know" gives "had known".
                    return $"had {GetPastParticiple(verb, IrregularVerbs.ContainsKey(verb))}";
                default:
                    return ToDisplayWhenNotConjugatable;
            }
        }

        /// <summary>
        /// "would" plus the bare verb, or "would have" plus the first past-participle alternative,
        /// as in "get" giving "would have gotten". Any other tense, such as "past", yields
        /// ToDisplayWhenNotConjugatable.
        /// </summary>
        private string ConjugateConditional(string verb, string tense, Shared.Enums.Persona? persona)
        {
            switch (tense.ToLower())
            {
                case "present":
                    return $"would {verb}";
                case "perfect":
                    return $"would have {GetPastParticiple(verb, IrregularVerbs.ContainsKey(verb))}";
                default:
                    return ToDisplayWhenNotConjugatable;
            }
        }

        /// <summary>
        /// The imperative is the bare verb whatever the persona and whatever tense was requested.
        /// </summary>
        private string ConjugateImperative(string verb, Shared.Enums.Persona? persona)
        {
            return verb;
        }

        /// <summary>
        /// "to" plus the verb, or "to have" plus the past participle: "see" gives "to see" and "to
        /// have seen".
        /// </summary>
        private string ConjugateInfinitive(string verb, string tense)
        {
            switch (tense.ToLower())
            {
                case "present":
                    return $"to {verb}";
                case "perfect":
                    return $"to have {GetPastParticiple(verb, IrregularVerbs.ContainsKey(verb))}";
                default:
                    return ToDisplayWhenNotConjugatable;
            }
        }

        /// <summary>
        /// Returns a single word with no auxiliary: "sing" gives "singing" for present and "sung"
        /// for past.
        /// </summary>
        private string ConjugateParticiple(string verb, string tense)
        {
            switch (tense.ToLower())
            {
                case "present":
                    return GetPresentParticiple(verb, IrregularVerbs.ContainsKey(verb));
                case "past":
                    return GetPastParticiple(verb, IrregularVerbs.ContainsKey(verb));
                default:
                    return ToDisplayWhenNotConjugatable;
            }
        }

        /// <summary>
        /// The present gerund is the same string as the present participle; the perfect gerund
        /// prefixes "having", so "eat" gives "having eaten".
        /// </summary>
        private string ConjugateGerund(string verb, string tense)
        {
            switch (tense.ToLower())
            {
                case "present":
                    return GetPresentParticiple(verb, IrregularVerbs.ContainsKey(verb));
                case "perfect":
                    return $"having {GetPastParticiple(verb, IrregularVerbs.ContainsKey(verb))}";
                default:
                    return ToDisplayWhenNotConjugatable;
            }
        }

        /// <summary>
        /// The table value is returned whole, not split on "/", so a PresentParticiple entry must
        /// hold a single form. Regular verbs go through AddIng.
        /// </summary>
        private string GetPresentParticiple(string verb, bool isIrregular)
        {
            if (isIrregular && IrregularVerbs.TryGetValue(verb, out var irregularVerb))
            {
                return irregularVerb.PresentParticiple;
            }
            return AddIng(verb);
        }

        /// <summary>
        /// Both conditions are needed: callers pass false for unlisted verbs, and TryGetValue
        /// supplies the entry for listed ones. Regular verbs share AddEd with the simple past.
        /// </summary>
        private string GetPastParticiple(string verb, bool isIrregular)
        {
            if (isIrregular && IrregularVerbs.TryGetValue(verb, out var irregularVerb))
            {
                // The first alternative is chosen: "show" gives "shown" and "melt" gives "melted".
                return irregularVerb.PastParticiple.Split('/')[0];
            }
            return AddEd(verb);
        }

        /// <summary>
        /// Adds the third-person-singular ending to a regular verb, trying the branches in order.
        /// </summary>
        private string AddThirdPersonS(string verb)
        {
            // A consonant plus "y" becomes "ies", as in "carry" to "carries"; a vowel before the
            // "y" falls through to a plain "s", as in "play" to "plays".
            if (verb.EndsWith("y") && verb.Length > 1 && IsConsonant(verb[verb.Length - 2]))
            {
                return verb.Substring(0, verb.Length - 1) + "ies";
            }
            // Sibilant endings and a final "o" take "es": "fix" to "fixes", "echo" to "echoes".
            if (verb.EndsWith("s") || verb.EndsWith("x") || verb.EndsWith("z") || verb.EndsWith("ch") || verb.EndsWith("sh") || verb.EndsWith("o"))
            {
                return verb + "es";
            }
            return verb + "s";
        }

        /// <summary>
        /// Builds a regular past or past participle. The branches are tried in order and the first
        /// match wins.
        /// </summary>
        private string AddEd(string verb)
        {
            // A final "e" needs only "d": "bake" to "baked", "agree" to "agreed". Because this is
            // tested first, a verb ending in "e" never reaches the doubling rule.
            if (verb.EndsWith("e"))
            {
                return verb + "d";
            }
            // "carry" gives "carried". "obey" keeps its "y" because the "e" before it is a vowel;
            // it then reaches the doubling check, which refuses a final "y", and ends as "obeyed".
            if (verb.EndsWith("y") && verb.Length > 1 && IsConsonant(verb[verb.Length - 2]))
            {
                return verb.Substring(0, verb.Length - 1) + "ied";
            }
            // "stop" gives "stopped" under the consonant-vowel-consonant rule in
            // ShouldDoubleConsonant.
            if (ShouldDoubleConsonant(verb))
            {
                return verb + verb[verb.Length - 1] + "ed";
            }
            return verb + "ed";
        }

        /// <summary>
        /// Builds the -ing form of a regular verb, trying the branches in order.
        /// </summary>
        private string AddIng(string verb)
        {
            // Drops a silent final "e", as in "bake" to "baking", but keeps it after "e", "o" and
            // "y": "agree" to "agreeing", "hoe" to "hoeing", "dye" to "dyeing". "ie" is excluded
            // here so it reaches the next branch.
            if (verb.EndsWith("e") && !verb.EndsWith("ee") && !verb.EndsWith("oe") && !verb.EndsWith("ye") && !verb.EndsWith("ie"))
            {
                return verb.Substring(0, verb.Length - 1) + "ing";
            }
            // "ie" becomes "y" before "ing": "tie" gives "tying".
            if (verb.EndsWith("ie"))
            {
                return verb.Substring(0, verb.Length - 2) + "ying";
            }
            // "stop" gives "stopping"; "rain" does not double, because "a" before "i" breaks the
            // consonant-vowel-consonant pattern.
            if (ShouldDoubleConsonant(verb))
            {
                return verb + verb[verb.Length - 1] + "ing";
            }
            return verb + "ing";
        }

        /// <summary>
        /// Decides doubling from the last three letters alone: consonant, vowel, consonant, with a
        /// final "w", "x" or "y" excluded. Because IsConsonant counts every non-vowel character as
        /// a consonant, a "y" in the first position of the pattern also counts as a consonant.
        /// "stop" returns true; "rain" and "fix" return false.
        /// </summary>
        private bool ShouldDoubleConsonant(string verb)
        {
            if (verb.Length < 2)
                return false;  // Ensure there are at least two characters to avoid index out of range errors.

            if (verb.Length >= 3 &&
                IsConsonant(verb[verb.Length - 1]) &&
                !IsConsonant(verb[verb.Length - 2]) &&
                IsConsonant(verb[verb.Length - 3]))
            {
                // Example: "row" fits consonant-vowel-consonant, but its final "w" blocks
                // doubling, so AddEd gives "rowed".
                char lastChar = verb[verb.Length - 1];

                // Do not double 'w', 'x', or 'y'
                if (lastChar == 'w' || lastChar == 'x' || lastChar == 'y')
                    return false;

                return true;
            }

            return false;
        }


        /// <summary>
        /// Any character other than the ten vowel letters counts as a consonant, so "y", digits,
        /// hyphens and spaces are all treated as consonants by the spelling rules. Uppercase vowels
        /// are listed, so the result does not depend on case.
        /// </summary>
        private bool IsConsonant(char c)
        {
            return !"aeiouAEIOU".Contains(c);
        }

        /// <summary>
        /// The infinitive must match the whole input. The present, past and past-participle lists
        /// are split on '/' and the input must equal one alternative, so "has" matches
        /// "has/have". The two EndsWith checks let an auxiliary phrase match by its last
        /// word: "had been" ends with " been". A form shared by several entries resolves
        /// according to table order.
        /// </summary>
        private bool IsFormOfIrregularVerb(string word, IrregularVerbForms forms)
        {
            // Example: "are" is found in the split of "am/is/are", so a lookup of "are" resolves
            // to the "be" entry.
            return word == forms.Infinitive || forms.Present.Split('/').Contains(word) || forms.Past.Split('/').Contains(word)
                   || forms.PastParticiple.Split('/').Contains(word) || word.EndsWith(" " + forms.PastParticiple)
                   || word.EndsWith(" " + forms.PresentParticiple);
        }

        /// <summary>
        /// Spelling heuristic behind ExtractVerbAtEndOfPhrase: a word passes if it is an irregular
        /// infinitive or ends in "ing", "ed", "s", "en" or "t". It judges spelling alone, so nouns
        /// such as "cats" or "garden" pass; "went" passes through its final "t" while "gave" does
        /// not.
        /// </summary>
        private bool IsLikelyVerb(string word)
        {
            if (string.IsNullOrWhiteSpace(word))
                return false;

            // Lowercased so the EndsWith tests also match input such as "WALKED"; the table lookup
            // ignores case on its own. Only the local copy changes, so the caller keeps its
            // original casing.
            word = word.ToLower();

            // Check against irregular verbs
            if (IrregularVerbs.ContainsKey(word))
            {
                return true;
            }

            // Check common verb endings
            if (word.EndsWith("ing") || word.EndsWith("ed") || word.EndsWith("s") || word.EndsWith("en") || word.EndsWith("t"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A fixed list of fourteen particles, compared after lowercasing. The array is built anew
        /// on each call.
        /// </summary>
        private bool IsParticle(string word)
        {
            // List of common English particles
            string[] particles = { "up", "down", "in", "out", "on", "off", "over", "under", "away", "back", "through", "around", "about", "along" };
            return particles.Contains(word.ToLower());
        }



        /// <summary>
        /// Returns the verb unchanged; ConjugatePresentSimple uses it for the present when no
        /// persona is given.
        /// </summary>
        private string GetBaseForm(string verb)
        {
            return verb;
        }

        /// <summary>
        /// Returns the pronoun for a persona, or an empty string for any value that has no entry in
        /// PersonaToEnglish.
        /// </summary>
        private string ConvertPersonaToEnglish(Shared.Enums.Persona persona)
        {
            if (!PersonaToEnglish.ContainsKey(persona))
                return "";
            return PersonaToEnglish[persona];
        }

        /// <summary>
        /// Nothing to release: the class has no instance fields, and its static tables last as long
        /// as the type itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
        }
    }
}
