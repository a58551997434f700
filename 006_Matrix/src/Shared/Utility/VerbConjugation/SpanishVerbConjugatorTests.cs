/*
 * Checks the Spanish conjugator against a hand-written table of expected forms and throws if any
 * generated form differs. The static method adds itself to the conjugator class, creates one
 * instance, and builds a three-level dictionary: verb infinitive, then mood-and-tense pair, then
 * persona, then the exact expected string. It asks that same instance which mood-and-tense pairs
 * it supports and checks only those, calling ConjugateVerb once per persona with masculine gender
 * and comparing the results as exact strings. Mismatches are counted and described line by line,
 * the instance is disposed, and a single exception carrying the summary and every failure line is
 * thrown at the end if anything failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Matrix.Shared.Enums;
using Matrix.Shared.Utility;

namespace Matrix.Shared.Utility.VerbConjugation
{
    public partial class SpanishVerbConjugator : VerbConjugatorBase
    {

        /// <summary>
        /// Takes no input and returns nothing; success is signalled only by returning normally and
        /// failure only by the exception at the end. No result is printed or logged on success. The
        /// table is rebuilt on every call, so the method has no state that carries between runs.
        /// </summary>
        public static void TestConjugation()
        {
            // One instance serves two roles: it supplies the list of supported mood-and-tense
            // pairs and it produces every form under test, so whatever it reports as supported
            // decides which table entries are compared. It is disposed near the end, after the
            // last comparison.
            var verbConjugator = new SpanishVerbConjugator();

            // totalTests counts only comparisons actually made, not table entries, so entries
            // whose mood-and-tense pair the conjugator does not report are left out of both
            // counters. failures can never exceed totalTests because each failure increment
            // follows a totalTests increment in the same iteration. If no table pair is reported
            // as supported, both stay at zero and the method returns without throwing.
            int totalTests = 0, failures = 0;
            // Gathers one text line per mismatch so that every failure can be reported together in
            // the final exception instead of stopping at the first wrong form. It stays empty when
            // all comparisons match and is then never read.
            var failedTests = new StringBuilder();

            // Verb "hablar"
            // 
            // Modo: indicativo
            // Tiempo: presente
            // FirstSingular: hablo
            // SecondSingular: hablas
            // ThirdSingular: habla
            // FirstPlural: hablamos
            // SecondPlural: habláis
            // ThirdPlural: hablan
            // 
            // Tiempo: futuro
            // FirstSingular: hablaré
            // SecondSingular: hablarás
            // ThirdSingular: hablará
            // FirstPlural: hablaremos
            // SecondPlural: hablaréis
            // ThirdPlural: hablarán
            // 
            // Tiempo: imperfecto
            // FirstSingular: hablaba
            // SecondSingular: hablabas
            // ThirdSingular: hablaba
            // FirstPlural: hablábamos
            // SecondPlural: hablabais
            // ThirdPlural: hablaban
            // 
            // Tiempo: pretérito
            // FirstSingular: hablé
            // SecondSingular: hablaste
            // ThirdSingular: habló
            // FirstPlural: hablamos
            // SecondPlural: hablasteis
            // ThirdPlural: hablaron
            // 
            // Tiempo: condicional
            // FirstSingular: hablaría
            // SecondSingular: hablarías
            // ThirdSingular: hablaría
            // FirstPlural: hablaríamos
            // SecondPlural: hablaríais
            // ThirdPlural: hablarían
            // 
            // Tiempo: presente perfecto
            // FirstSingular: he hablado
            // SecondSingular: has hablado
            // ThirdSingular: ha hablado
            // FirstPlural: hemos hablado
            // SecondPlural: habéis hablado
            // ThirdPlural: han hablado
            // 
            // Tiempo: futuro perfecto
            // FirstSingular: habré hablado
            // SecondSingular: habrás hablado
            // ThirdSingular: habrá hablado
            // FirstPlural: habremos hablado
            // SecondPlural: habréis hablado
            // ThirdPlural: habrán hablado
            // 
            // Tiempo: pluscuamperfecto
            // FirstSingular: había hablado
            // SecondSingular: habías hablado
            // ThirdSingular: había hablado
            // FirstPlural: habíamos hablado
            // SecondPlural: habíais hablado
            // ThirdPlural: habían hablado
            // 
            // Tiempo: pretérito anterior
            // FirstSingular: hube hablado
            // SecondSingular: hubiste hablado
            // ThirdSingular: hubo hablado
            // FirstPlural: hubimos hablado
            // SecondPlural: hubisteis hablado
            // ThirdPlural: hubieron hablado
            // 
            // Tiempo: condicional perfecto
            // FirstSingular: habría hablado
            // SecondSingular: habrías hablado
            // ThirdSingular: habría hablado
            // FirstPlural: habríamos hablado
            // SecondPlural: habríais hablado
            // ThirdPlural: habrían hablado
            // 
            // Modo: subjuntivo
            // Tiempo: presente
            // FirstSingular: hable
            // SecondSingular: hables
            // ThirdSingular: hable
            // FirstPlural: hablemos
            // SecondPlural: habléis
            // ThirdPlural: hablen
            // 
            // Tiempo: imperfecto
            // FirstSingular: hablara
            // SecondSingular: hablaras
            // ThirdSingular: hablara
            // FirstPlural: habláramos
            // SecondPlural: hablarais
            // ThirdPlural: hablaran
            // 
            // Tiempo: futuro
            // FirstSingular: hablare
            // SecondSingular: hablares
            // ThirdSingular: hablare
            // FirstPlural: habláremos
            // SecondPlural: hablareis
            // ThirdPlural: hablaren
            // 
            // Tiempo: presente perfecto
            // FirstSingular: haya hablado
            // SecondSingular: hayas hablado
            // ThirdSingular: haya hablado
            // FirstPlural: hayamos hablado
            // SecondPlural: hayáis hablado
            // ThirdPlural: hayan hablado
            // 
            // Tiempo: futuro perfecto
            // FirstSingular: hubiere hablado
            // SecondSingular: hubieres hablado
            // ThirdSingular: hubiere hablado
            // FirstPlural: hubiéremos hablado
            // SecondPlural: hubiereis hablado
            // ThirdPlural: hubieren hablado
            // 
            // Tiempo: pluscuamperfecto
            // FirstSingular: hubiera hablado
            // SecondSingular: hubieras hablado
            // ThirdSingular: hubiera hablado
            // FirstPlural: hubiéramos hablado
            // SecondPlural: hubierais hablado
            // ThirdPlural: hubieran hablado
            // 
            // Modo: imperativo afirmativo
            // Tiempo: presente
            // FirstSingular: -
            // SecondSingular: habla
            // ThirdSingular: hablad
            // FirstPlural: -
            // SecondPlural: hable
            // ThirdPlural: hablen
            // 
            // Modo: imperativo negativo
            // Tiempo: presente
            // FirstSingular: -
            // SecondSingular: no hables
            // ThirdSingular: no habléis
            // FirstPlural: -
            // SecondPlural: no hable
            // ThirdPlural: no hablen
            // 
            // Modo: infinitivo
            // Tiempo: presente
            // FirstSingular: hablar
            // SecondSingular: hablar
            // ThirdSingular: hablar
            // FirstPlural: hablar
            // SecondPlural: hablar
            // ThirdPlural: hablar
            // 
            // Modo: gerundio
            // Tiempo: presente
            // FirstSingular: hablando
            // SecondSingular: hablando
            // ThirdSingular: hablando
            // FirstPlural: hablando
            // SecondPlural: hablando
            // ThirdPlural: hablando
            // 
            // Modo: participio
            // Tiempo: presente
            // FirstSingular: hablado
            // SecondSingular: hablado
            // ThirdSingular: hablado
            // FirstPlural: hablado
            // SecondPlural: hablado
            // ThirdPlural: hablado

            var verbConjugations = new Dictionary<string, Dictionary<MoodAndTense, Dictionary<Persona, string>>>
            {
                {
                    "hablar", new Dictionary<MoodAndTense, Dictionary<Persona, string>>
                    {
                        {
                            new MoodAndTense("indicativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hablo"},
                                {Persona.SecondSingular, "hablas"},
                                {Persona.ThirdSingular, "habla"},
                                {Persona.FirstPlural, "hablamos"},
                                {Persona.SecondPlural, "habláis"},
                                {Persona.ThirdPlural, "hablan"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "futuro"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hablaré"},
                                {Persona.SecondSingular, "hablarás"},
                                {Persona.ThirdSingular, "hablará"},
                                {Persona.FirstPlural, "hablaremos"},
                                {Persona.SecondPlural, "hablaréis"},
                                {Persona.ThirdPlural, "hablarán"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "imperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hablaba"},
                                {Persona.SecondSingular, "hablabas"},
                                {Persona.ThirdSingular, "hablaba"},
                                {Persona.FirstPlural, "hablábamos"},
                                {Persona.SecondPlural, "hablabais"},
                                {Persona.ThirdPlural, "hablaban"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pretérito"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hablé"},
                                {Persona.SecondSingular, "hablaste"},
                                {Persona.ThirdSingular, "habló"},
                                {Persona.FirstPlural, "hablamos"},
                                {Persona.SecondPlural, "hablasteis"},
                                {Persona.ThirdPlural, "hablaron"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "condicional"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hablaría"},
                                {Persona.SecondSingular, "hablarías"},
                                {Persona.ThirdSingular, "hablaría"},
                                {Persona.FirstPlural, "hablaríamos"},
                                {Persona.SecondPlural, "hablaríais"},
                                {Persona.ThirdPlural, "hablarían"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "presente perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "he hablado"},
                                {Persona.SecondSingular, "has hablado"},
                                {Persona.ThirdSingular, "ha hablado"},
                                {Persona.FirstPlural, "hemos hablado"},
                                {Persona.SecondPlural, "habéis hablado"},
                                {Persona.ThirdPlural, "han hablado"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "futuro perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "habré hablado"},
                                {Persona.SecondSingular, "habrás hablado"},
                                {Persona.ThirdSingular, "habrá hablado"},
                                {Persona.FirstPlural, "habremos hablado"},
                                {Persona.SecondPlural, "habréis hablado"},
                                {Persona.ThirdPlural, "habrán hablado"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pluscuamperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "había hablado"},
                                {Persona.SecondSingular, "habías hablado"},
                                {Persona.ThirdSingular, "había hablado"},
                                {Persona.FirstPlural, "habíamos hablado"},
                                {Persona.SecondPlural, "habíais hablado"},
                                {Persona.ThirdPlural, "habían hablado"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pretérito anterior"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hube hablado"},
                                {Persona.SecondSingular, "hubiste hablado"},
                                {Persona.ThirdSingular, "hubo hablado"},
                                {Persona.FirstPlural, "hubimos hablado"},
                                {Persona.SecondPlural, "hubisteis hablado"},
                                {Persona.ThirdPlural, "hubieron hablado"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "condicional perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "habría hablado"},
                                {Persona.SecondSingular, "habrías hablado"},
                                {Persona.ThirdSingular, "habría hablado"},
                                {Persona.FirstPlural, "habríamos hablado"},
                                {Persona.SecondPlural, "habríais hablado"},
                                {Persona.ThirdPlural, "habrían hablado"}
                            }
                        },
                        
                        {
                            new MoodAndTense("subjuntivo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hable"},
                                {Persona.SecondSingular, "hables"},
                                {Persona.ThirdSingular, "hable"},
                                {Persona.FirstPlural, "hablemos"},
                                {Persona.SecondPlural, "habléis"},
                                {Persona.ThirdPlural, "hablen"}
                            }
                        },
                        
                        {
                            new MoodAndTense("subjuntivo", "imperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hablara"},
                                {Persona.SecondSingular, "hablaras"},
                                {Persona.ThirdSingular, "hablara"},
                                {Persona.FirstPlural, "habláramos"},
                                {Persona.SecondPlural, "hablarais"},
                                {Persona.ThirdPlural, "hablaran"}
                            }
                        },
                        
                        {
                            new MoodAndTense("subjuntivo", "futuro"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hablare"},
                                {Persona.SecondSingular, "hablares"},
                                {Persona.ThirdSingular, "hablare"},
                                {Persona.FirstPlural, "habláremos"},
                                {Persona.SecondPlural, "hablareis"},
                                {Persona.ThirdPlural, "hablaren"}
                            }
                        },
                        
                        {
                            new MoodAndTense("subjuntivo", "presente perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "haya hablado"},
                                {Persona.SecondSingular, "hayas hablado"},
                                {Persona.ThirdSingular, "haya hablado"},
                                {Persona.FirstPlural, "hayamos hablado"},
                                {Persona.SecondPlural, "hayáis hablado"},
                                {Persona.ThirdPlural, "hayan hablado"}
                            }
                        },
                        
                        {
                            new MoodAndTense("subjuntivo", "futuro perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hubiere hablado"},
                                {Persona.SecondSingular, "hubieres hablado"},
                                {Persona.ThirdSingular, "hubiere hablado"},
                                {Persona.FirstPlural, "hubiéremos hablado"},
                                {Persona.SecondPlural, "hubiereis hablado"},
                                {Persona.ThirdPlural, "hubieren hablado"}
                            }
                        },
                        
                        {
                            new MoodAndTense("subjuntivo", "pluscuamperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hubiera hablado"},
                                {Persona.SecondSingular, "hubieras hablado"},
                                {Persona.ThirdSingular, "hubiera hablado"},
                                {Persona.FirstPlural, "hubiéramos hablado"},
                                {Persona.SecondPlural, "hubierais hablado"},
                                {Persona.ThirdPlural, "hubieran hablado"}
                            }
                        },
                        
                        {
                            new MoodAndTense("imperativo afirmativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "-"},
                                {Persona.SecondSingular, "habla"},
                                {Persona.ThirdSingular, "hablad"},
                                {Persona.FirstPlural, "-"},
                                {Persona.SecondPlural, "hable"},
                                {Persona.ThirdPlural, "hablen"}
                            }
                        },
                        
                        {
                            new MoodAndTense("imperativo negativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "-"},
                                {Persona.SecondSingular, "no hables"},
                                {Persona.ThirdSingular, "no habléis"},
                                {Persona.FirstPlural, "-"},
                                {Persona.SecondPlural, "no hable"},
                                {Persona.ThirdPlural, "no hablen"}
                            }
                        },
                        
                        {
                            new MoodAndTense("infinitivo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hablar"},
                                {Persona.SecondSingular, "hablar"},
                                {Persona.ThirdSingular, "hablar"},
                                {Persona.FirstPlural, "hablar"},
                                {Persona.SecondPlural, "hablar"},
                                {Persona.ThirdPlural, "hablar"}
                            }
                        },
                        
                        {
                            new MoodAndTense("gerundio", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hablando"},
                                {Persona.SecondSingular, "hablando"},
                                {Persona.ThirdSingular, "hablando"},
                                {Persona.FirstPlural, "hablando"},
                                {Persona.SecondPlural, "hablando"},
                                {Persona.ThirdPlural, "hablando"}
                            }
                        },
                        
                        {
                            new MoodAndTense("participio", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hablado"},
                                {Persona.SecondSingular, "hablado"},
                                {Persona.ThirdSingular, "hablado"},
                                {Persona.FirstPlural, "hablado"},
                                {Persona.SecondPlural, "hablado"},
                                {Persona.ThirdPlural, "hablado"}
                            }
                        }
                    }
                },

                {
                    "comer", new Dictionary<MoodAndTense, Dictionary<Persona, string>>
                    {
                        {
                            new MoodAndTense("indicativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "como"},
                                {Persona.SecondSingular, "comes"},
                                {Persona.ThirdSingular, "come"},
                                {Persona.FirstPlural, "comemos"},
                                {Persona.SecondPlural, "coméis"},
                                {Persona.ThirdPlural, "comen"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "futuro"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "comeré"},
                                {Persona.SecondSingular, "comerás"},
                                {Persona.ThirdSingular, "comerá"},
                                {Persona.FirstPlural, "comeremos"},
                                {Persona.SecondPlural, "comeréis"},
                                {Persona.ThirdPlural, "comerán"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "imperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "comía"},
                                {Persona.SecondSingular, "comías"},
                                {Persona.ThirdSingular, "comía"},
                                {Persona.FirstPlural, "comíamos"},
                                {Persona.SecondPlural, "comíais"},
                                {Persona.ThirdPlural, "comían"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pretérito"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "comí"},
                                {Persona.SecondSingular, "comiste"},
                                {Persona.ThirdSingular, "comió"},
                                {Persona.FirstPlural, "comimos"},
                                {Persona.SecondPlural, "comisteis"},
                                {Persona.ThirdPlural, "comieron"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "condicional"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "comería"},
                                {Persona.SecondSingular, "comerías"},
                                {Persona.ThirdSingular, "comería"},
                                {Persona.FirstPlural, "comeríamos"},
                                {Persona.SecondPlural, "comeríais"},
                                {Persona.ThirdPlural, "comerían"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "presente perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "he comido"},
                                {Persona.SecondSingular, "has comido"},
                                {Persona.ThirdSingular, "ha comido"},
                                {Persona.FirstPlural, "hemos comido"},
                                {Persona.SecondPlural, "habéis comido"},
                                {Persona.ThirdPlural, "han comido"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "futuro perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "habré comido"},
                                {Persona.SecondSingular, "habrás comido"},
                                {Persona.ThirdSingular, "habrá comido"},
                                {Persona.FirstPlural, "habremos comido"},
                                {Persona.SecondPlural, "habréis comido"},
                                {Persona.ThirdPlural, "habrán comido"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pluscuamperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "había comido"},
                                {Persona.SecondSingular, "habías comido"},
                                {Persona.ThirdSingular, "había comido"},
                                {Persona.FirstPlural, "habíamos comido"},
                                {Persona.SecondPlural, "habíais comido"},
                                {Persona.ThirdPlural, "habían comido"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pretérito anterior"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hube comido"},
                                {Persona.SecondSingular, "hubiste comido"},
                                {Persona.ThirdSingular, "hubo comido"},
                                {Persona.FirstPlural, "hubimos comido"},
                                {Persona.SecondPlural, "hubisteis comido"},
                                {Persona.ThirdPlural, "hubieron comido"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "condicional perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "habría comido"},
                                {Persona.SecondSingular, "habrías comido"},
                                {Persona.ThirdSingular, "habría comido"},
                                {Persona.FirstPlural, "habríamos comido"},
                                {Persona.SecondPlural, "habríais comido"},
                                {Persona.ThirdPlural, "habrían comido"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "coma"},
                                {Persona.SecondSingular, "comas"},
                                {Persona.ThirdSingular, "coma"},
                                {Persona.FirstPlural, "comamos"},
                                {Persona.SecondPlural, "comáis"},
                                {Persona.ThirdPlural, "coman"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "imperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "comiera"},
                                {Persona.SecondSingular, "comieras"},
                                {Persona.ThirdSingular, "comiera"},
                                {Persona.FirstPlural, "comiéramos"},
                                {Persona.SecondPlural, "comierais"},
                                {Persona.ThirdPlural, "comieran"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "futuro"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "comiere"},
                                {Persona.SecondSingular, "comieres"},
                                {Persona.ThirdSingular, "comiere"},
                                {Persona.FirstPlural, "comiéremos"},
                                {Persona.SecondPlural, "comiereis"},
                                {Persona.ThirdPlural, "comieren"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "presente perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "haya comido"},
                                {Persona.SecondSingular, "hayas comido"},
                                {Persona.ThirdSingular, "haya comido"},
                                {Persona.FirstPlural, "hayamos comido"},
                                {Persona.SecondPlural, "hayáis comido"},
                                {Persona.ThirdPlural, "hayan comido"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "futuro perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hubiere comido"},
                                {Persona.SecondSingular, "hubieres comido"},
                                {Persona.ThirdSingular, "hubiere comido"},
                                {Persona.FirstPlural, "hubiéremos comido"},
                                {Persona.SecondPlural, "hubiereis comido"},
                                {Persona.ThirdPlural, "hubieren comido"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "pluscuamperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hubiera comido"},
                                {Persona.SecondSingular, "hubieras comido"},
                                {Persona.ThirdSingular, "hubiera comido"},
                                {Persona.FirstPlural, "hubiéramos comido"},
                                {Persona.SecondPlural, "hubierais comido"},
                                {Persona.ThirdPlural, "hubieran comido"}
                            }
                        },

                        {
                            new MoodAndTense("imperativo afirmativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "-"},
                                {Persona.SecondSingular, "come"},
                                {Persona.ThirdSingular, "comed"},
                                {Persona.FirstPlural, "-"},
                                {Persona.SecondPlural, "coma"},
                                {Persona.ThirdPlural, "coman"}
                            }
                        },

                        {
                            new MoodAndTense("imperativo negativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "-"},
                                {Persona.SecondSingular, "no comas"},
                                {Persona.ThirdSingular, "no comáis"},
                                {Persona.FirstPlural, "-"},
                                {Persona.SecondPlural, "no coma"},
                                {Persona.ThirdPlural, "no coman"}
                            }
                        },

                        {
                            new MoodAndTense("infinitivo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "comer"},
                                {Persona.SecondSingular, "comer"},
                                {Persona.ThirdSingular, "comer"},
                                {Persona.FirstPlural, "comer"},
                                {Persona.SecondPlural, "comer"},
                                {Persona.ThirdPlural, "comer"}
                            }
                        },

                        {
                            new MoodAndTense("gerundio", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "comiendo"},
                                {Persona.SecondSingular, "comiendo"},
                                {Persona.ThirdSingular, "comiendo"},
                                {Persona.FirstPlural, "comiendo"},
                                {Persona.SecondPlural, "comiendo"},
                                {Persona.ThirdPlural, "comiendo"}
                            }
                        },

                        {
                            new MoodAndTense("participio", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "comido"},
                                {Persona.SecondSingular, "comido"},
                                {Persona.ThirdSingular, "comido"},
                                {Persona.FirstPlural, "comido"},
                                {Persona.SecondPlural, "comido"},
                                {Persona.ThirdPlural, "comido"}
                            }
                        }
                    }
                },

                {
                    "vivir", new Dictionary<MoodAndTense, Dictionary<Persona, string>>
                    {
                        {
                            new MoodAndTense("indicativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "vivo"},
                                {Persona.SecondSingular, "vives"},
                                {Persona.ThirdSingular, "vive"},
                                {Persona.FirstPlural, "vivimos"},
                                {Persona.SecondPlural, "vivís"},
                                {Persona.ThirdPlural, "viven"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "futuro"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "viviré"},
                                {Persona.SecondSingular, "vivirás"},
                                {Persona.ThirdSingular, "vivirá"},
                                {Persona.FirstPlural, "viviremos"},
                                {Persona.SecondPlural, "viviréis"},
                                {Persona.ThirdPlural, "vivirán"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "imperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "vivía"},
                                {Persona.SecondSingular, "vivías"},
                                {Persona.ThirdSingular, "vivía"},
                                {Persona.FirstPlural, "vivíamos"},
                                {Persona.SecondPlural, "vivíais"},
                                {Persona.ThirdPlural, "vivían"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pretérito"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "viví"},
                                {Persona.SecondSingular, "viviste"},
                                {Persona.ThirdSingular, "vivió"},
                                {Persona.FirstPlural, "vivimos"},
                                {Persona.SecondPlural, "vivisteis"},
                                {Persona.ThirdPlural, "vivieron"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "condicional"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "viviría"},
                                {Persona.SecondSingular, "vivirías"},
                                {Persona.ThirdSingular, "viviría"},
                                {Persona.FirstPlural, "viviríamos"},
                                {Persona.SecondPlural, "viviríais"},
                                {Persona.ThirdPlural, "vivirían"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "presente perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "he vivido"},
                                {Persona.SecondSingular, "has vivido"},
                                {Persona.ThirdSingular, "ha vivido"},
                                {Persona.FirstPlural, "hemos vivido"},
                                {Persona.SecondPlural, "habéis vivido"},
                                {Persona.ThirdPlural, "han vivido"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "futuro perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "habré vivido"},
                                {Persona.SecondSingular, "habrás vivido"},
                                {Persona.ThirdSingular, "habrá vivido"},
                                {Persona.FirstPlural, "habremos vivido"},
                                {Persona.SecondPlural, "habréis vivido"},
                                {Persona.ThirdPlural, "habrán vivido"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pluscuamperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "había vivido"},
                                {Persona.SecondSingular, "habías vivido"},
                                {Persona.ThirdSingular, "había vivido"},
                                {Persona.FirstPlural, "habíamos vivido"},
                                {Persona.SecondPlural, "habíais vivido"},
                                {Persona.ThirdPlural, "habían vivido"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pretérito anterior"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hube vivido"},
                                {Persona.SecondSingular, "hubiste vivido"},
                                {Persona.ThirdSingular, "hubo vivido"},
                                {Persona.FirstPlural, "hubimos vivido"},
                                {Persona.SecondPlural, "hubisteis vivido"},
                                {Persona.ThirdPlural, "hubieron vivido"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "condicional perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "habría vivido"},
                                {Persona.SecondSingular, "habrías vivido"},
                                {Persona.ThirdSingular, "habría vivido"},
                                {Persona.FirstPlural, "habríamos vivido"},
                                {Persona.SecondPlural, "habríais vivido"},
                                {Persona.ThirdPlural, "habrían vivido"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "viva"},
                                {Persona.SecondSingular, "vivas"},
                                {Persona.ThirdSingular, "viva"},
                                {Persona.FirstPlural, "vivamos"},
                                {Persona.SecondPlural, "viváis"},
                                {Persona.ThirdPlural, "vivan"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "imperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "viviera"},
                                {Persona.SecondSingular, "vivieras"},
                                {Persona.ThirdSingular, "viviera"},
                                {Persona.FirstPlural, "viviéramos"},
                                {Persona.SecondPlural, "vivierais"},
                                {Persona.ThirdPlural, "vivieran"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "futuro"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "viviere"},
                                {Persona.SecondSingular, "vivieres"},
                                {Persona.ThirdSingular, "viviere"},
                                {Persona.FirstPlural, "viviéremos"},
                                {Persona.SecondPlural, "viviereis"},
                                {Persona.ThirdPlural, "vivieren"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "presente perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "haya vivido"},
                                {Persona.SecondSingular, "hayas vivido"},
                                {Persona.ThirdSingular, "haya vivido"},
                                {Persona.FirstPlural, "hayamos vivido"},
                                {Persona.SecondPlural, "hayáis vivido"},
                                {Persona.ThirdPlural, "hayan vivido"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "futuro perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hubiere vivido"},
                                {Persona.SecondSingular, "hubieres vivido"},
                                {Persona.ThirdSingular, "hubiere vivido"},
                                {Persona.FirstPlural, "hubiéremos vivido"},
                                {Persona.SecondPlural, "hubiereis vivido"},
                                {Persona.ThirdPlural, "hubieren vivido"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "pluscuamperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hubiera vivido"},
                                {Persona.SecondSingular, "hubieras vivido"},
                                {Persona.ThirdSingular, "hubiera vivido"},
                                {Persona.FirstPlural, "hubiéramos vivido"},
                                {Persona.SecondPlural, "hubierais vivido"},
                                {Persona.ThirdPlural, "hubieran vivido"}
                            }
                        },

                        {
                            new MoodAndTense("imperativo afirmativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "-"},
                                {Persona.SecondSingular, "vive"},
                                {Persona.ThirdSingular, "vivid"},
                                {Persona.FirstPlural, "-"},
                                {Persona.SecondPlural, "viva"},
                                {Persona.ThirdPlural, "vivan"}
                            }
                        },

                        {
                            new MoodAndTense("imperativo negativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "-"},
                                {Persona.SecondSingular, "no vivas"},
                                {Persona.ThirdSingular, "no viváis"},
                                {Persona.FirstPlural, "-"},
                                {Persona.SecondPlural, "no viva"},
                                {Persona.ThirdPlural, "no vivan"}
                            }
                        },

                        {
                            new MoodAndTense("infinitivo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "vivir"},
                                {Persona.SecondSingular, "vivir"},
                                {Persona.ThirdSingular, "vivir"},
                                {Persona.FirstPlural, "vivir"},
                                {Persona.SecondPlural, "vivir"},
                                {Persona.ThirdPlural, "vivir"}
                            }
                        },

                        {
                            new MoodAndTense("gerundio", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "viviendo"},
                                {Persona.SecondSingular, "viviendo"},
                                {Persona.ThirdSingular, "viviendo"},
                                {Persona.FirstPlural, "viviendo"},
                                {Persona.SecondPlural, "viviendo"},
                                {Persona.ThirdPlural, "viviendo"}
                            }
                        },

                        {
                            new MoodAndTense("participio", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "vivido"},
                                {Persona.SecondSingular, "vivido"},
                                {Persona.ThirdSingular, "vivido"},
                                {Persona.FirstPlural, "vivido"},
                                {Persona.SecondPlural, "vivido"},
                                {Persona.ThirdPlural, "vivido"}
                            }
                        }
                    }
                },

                {
                    "trabajar",
                    new Dictionary<MoodAndTense, Dictionary<Persona, string>>
                    {
                        {
                            new MoodAndTense("indicativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "trabajo"},
                                {Persona.SecondSingular, "trabajas"},
                                {Persona.ThirdSingular, "trabaja"},
                                {Persona.FirstPlural, "trabajamos"},
                                {Persona.SecondPlural, "trabajáis"},
                                {Persona.ThirdPlural, "trabajan"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "futuro"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "trabajaré"},
                                {Persona.SecondSingular, "trabajarás"},
                                {Persona.ThirdSingular, "trabajará"},
                                {Persona.FirstPlural, "trabajaremos"},
                                {Persona.SecondPlural, "trabajaréis"},
                                {Persona.ThirdPlural, "trabajarán"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "imperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "trabajaba"},
                                {Persona.SecondSingular, "trabajabas"},
                                {Persona.ThirdSingular, "trabajaba"},
                                {Persona.FirstPlural, "trabajábamos"},
                                {Persona.SecondPlural, "trabajabais"},
                                {Persona.ThirdPlural, "trabajaban"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pretérito"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "trabajé"},
                                {Persona.SecondSingular, "trabajaste"},
                                {Persona.ThirdSingular, "trabajó"},
                                {Persona.FirstPlural, "trabajamos"},
                                {Persona.SecondPlural, "trabajasteis"},
                                {Persona.ThirdPlural, "trabajaron"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "condicional"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "trabajaría"},
                                {Persona.SecondSingular, "trabajarías"},
                                {Persona.ThirdSingular, "trabajaría"},
                                {Persona.FirstPlural, "trabajaríamos"},
                                {Persona.SecondPlural, "trabajaríais"},
                                {Persona.ThirdPlural, "trabajarían"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "presente perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "he trabajado"},
                                {Persona.SecondSingular, "has trabajado"},
                                {Persona.ThirdSingular, "ha trabajado"},
                                {Persona.FirstPlural, "hemos trabajado"},
                                {Persona.SecondPlural, "habéis trabajado"},
                                {Persona.ThirdPlural, "han trabajado"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "futuro perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "habré trabajado"},
                                {Persona.SecondSingular, "habrás trabajado"},
                                {Persona.ThirdSingular, "habrá trabajado"},
                                {Persona.FirstPlural, "habremos trabajado"},
                                {Persona.SecondPlural, "habréis trabajado"},
                                {Persona.ThirdPlural, "habrán trabajado"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pluscuamperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "había trabajado"},
                                {Persona.SecondSingular, "habías trabajado"},
                                {Persona.ThirdSingular, "había trabajado"},
                                {Persona.FirstPlural, "habíamos trabajado"},
                                {Persona.SecondPlural, "habíais trabajado"},
                                {Persona.ThirdPlural, "habían trabajado"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pretérito anterior"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hube trabajado"},
                                {Persona.SecondSingular, "hubiste trabajado"},
                                {Persona.ThirdSingular, "hubo trabajado"},
                                {Persona.FirstPlural, "hubimos trabajado"},
                                {Persona.SecondPlural, "hubisteis trabajado"},
                                {Persona.ThirdPlural, "hubieron trabajado"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "condicional perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "habría trabajado"},
                                {Persona.SecondSingular, "habrías trabajado"},
                                {Persona.ThirdSingular, "habría trabajado"},
                                {Persona.FirstPlural, "habríamos trabajado"},
                                {Persona.SecondPlural, "habríais trabajado"},
                                {Persona.ThirdPlural, "habrían trabajado"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "trabaje"},
                                {Persona.SecondSingular, "trabajes"},
                                {Persona.ThirdSingular, "trabaje"},
                                {Persona.FirstPlural, "trabajemos"},
                                {Persona.SecondPlural, "trabajéis"},
                                {Persona.ThirdPlural, "trabajen"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "imperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "trabajara"},
                                {Persona.SecondSingular, "trabajaras"},
                                {Persona.ThirdSingular, "trabajara"},
                                {Persona.FirstPlural, "trabajáramos"},
                                {Persona.SecondPlural, "trabajarais"},
                                {Persona.ThirdPlural, "trabajaran"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "futuro"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "trabajare"},
                                {Persona.SecondSingular, "trabajares"},
                                {Persona.ThirdSingular, "trabajare"},
                                {Persona.FirstPlural, "trabajáremos"},
                                {Persona.SecondPlural, "trabajareis"},
                                {Persona.ThirdPlural, "trabajaren"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "presente perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "haya trabajado"},
                                {Persona.SecondSingular, "hayas trabajado"},
                                {Persona.ThirdSingular, "haya trabajado"},
                                {Persona.FirstPlural, "hayamos trabajado"},
                                {Persona.SecondPlural, "hayáis trabajado"},
                                {Persona.ThirdPlural, "hayan trabajado"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "futuro perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hubiere trabajado"},
                                {Persona.SecondSingular, "hubieres trabajado"},
                                {Persona.ThirdSingular, "hubiere trabajado"},
                                {Persona.FirstPlural, "hubiéremos trabajado"},
                                {Persona.SecondPlural, "hubiereis trabajado"},
                                {Persona.ThirdPlural, "hubieren trabajado"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "pluscuamperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hubiera trabajado"},
                                {Persona.SecondSingular, "hubieras trabajado"},
                                {Persona.ThirdSingular, "hubiera trabajado"},
                                {Persona.FirstPlural, "hubiéramos trabajado"},
                                {Persona.SecondPlural, "hubierais trabajado"},
                                {Persona.ThirdPlural, "hubieran trabajado"}
                            }
                        },

                        {
                            new MoodAndTense("imperativo afirmativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "-"},
                                {Persona.SecondSingular, "trabaja"},
                                {Persona.ThirdSingular, "trabajad"},
                                {Persona.FirstPlural, "-"},
                                {Persona.SecondPlural, "trabaje"},
                                {Persona.ThirdPlural, "trabajen"}
                            }
                        },

                        {
                            new MoodAndTense("imperativo negativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "-"},
                                {Persona.SecondSingular, "no trabajes"},
                                {Persona.ThirdSingular, "no trabajéis"},
                                {Persona.FirstPlural, "-"},
                                {Persona.SecondPlural, "no trabaje"},
                                {Persona.ThirdPlural, "no trabajen"}
                            }
                        },

                        {
                            new MoodAndTense("infinitivo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "trabajar"},
                                {Persona.SecondSingular, "trabajar"},
                                {Persona.ThirdSingular, "trabajar"},
                                {Persona.FirstPlural, "trabajar"},
                                {Persona.SecondPlural, "trabajar"},
                                {Persona.ThirdPlural, "trabajar"}
                            }
                        },

                        {
                            new MoodAndTense("gerundio", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "trabajando"},
                                {Persona.SecondSingular, "trabajando"},
                                {Persona.ThirdSingular, "trabajando"},
                                {Persona.FirstPlural, "trabajando"},
                                {Persona.SecondPlural, "trabajando"},
                                {Persona.ThirdPlural, "trabajando"}
                            }
                        },

                        {
                            new MoodAndTense("participio", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "trabajado"},
                                {Persona.SecondSingular, "trabajado"},
                                {Persona.ThirdSingular, "trabajado"},
                                {Persona.FirstPlural, "trabajado"},
                                {Persona.SecondPlural, "trabajado"},
                                {Persona.ThirdPlural, "trabajado"}
                            }
                        }
                    }
                },

                {
                    "estudiar", new Dictionary<MoodAndTense, Dictionary<Persona, string>>
                    {
                        {
                            new MoodAndTense("indicativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "estudio"},
                                {Persona.SecondSingular, "estudias"},
                                {Persona.ThirdSingular, "estudia"},
                                {Persona.FirstPlural, "estudiamos"},
                                {Persona.SecondPlural, "estudiáis"},
                                {Persona.ThirdPlural, "estudian"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "futuro"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "estudiaré"},
                                {Persona.SecondSingular, "estudiarás"},
                                {Persona.ThirdSingular, "estudiará"},
                                {Persona.FirstPlural, "estudiaremos"},
                                {Persona.SecondPlural, "estudiaréis"},
                                {Persona.ThirdPlural, "estudiarán"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "imperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "estudiaba"},
                                {Persona.SecondSingular, "estudiabas"},
                                {Persona.ThirdSingular, "estudiaba"},
                                {Persona.FirstPlural, "estudiábamos"},
                                {Persona.SecondPlural, "estudiabais"},
                                {Persona.ThirdPlural, "estudiaban"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pretérito"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "estudié"},
                                {Persona.SecondSingular, "estudiaste"},
                                {Persona.ThirdSingular, "estudió"},
                                {Persona.FirstPlural, "estudiamos"},
                                {Persona.SecondPlural, "estudiasteis"},
                                {Persona.ThirdPlural, "estudiaron"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "condicional"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "estudiaría"},
                                {Persona.SecondSingular, "estudiarías"},
                                {Persona.ThirdSingular, "estudiaría"},
                                {Persona.FirstPlural, "estudiaríamos"},
                                {Persona.SecondPlural, "estudiaríais"},
                                {Persona.ThirdPlural, "estudiarían"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "presente perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "he estudiado"},
                                {Persona.SecondSingular, "has estudiado"},
                                {Persona.ThirdSingular, "ha estudiado"},
                                {Persona.FirstPlural, "hemos estudiado"},
                                {Persona.SecondPlural, "habéis estudiado"},
                                {Persona.ThirdPlural, "han estudiado"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "futuro perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "habré estudiado"},
                                {Persona.SecondSingular, "habrás estudiado"},
                                {Persona.ThirdSingular, "habrá estudiado"},
                                {Persona.FirstPlural, "habremos estudiado"},
                                {Persona.SecondPlural, "habréis estudiado"},
                                {Persona.ThirdPlural, "habrán estudiado"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pluscuamperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "había estudiado"},
                                {Persona.SecondSingular, "habías estudiado"},
                                {Persona.ThirdSingular, "había estudiado"},
                                {Persona.FirstPlural, "habíamos estudiado"},
                                {Persona.SecondPlural, "habíais estudiado"},
                                {Persona.ThirdPlural, "habían estudiado"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pretérito anterior"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hube estudiado"},
                                {Persona.SecondSingular, "hubiste estudiado"},
                                {Persona.ThirdSingular, "hubo estudiado"},
                                {Persona.FirstPlural, "hubimos estudiado"},
                                {Persona.SecondPlural, "hubisteis estudiado"},
                                {Persona.ThirdPlural, "hubieron estudiado"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "condicional perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "habría estudiado"},
                                {Persona.SecondSingular, "habrías estudiado"},
                                {Persona.ThirdSingular, "habría estudiado"},
                                {Persona.FirstPlural, "habríamos estudiado"},
                                {Persona.SecondPlural, "habríais estudiado"},
                                {Persona.ThirdPlural, "habrían estudiado"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "estudie"},
                                {Persona.SecondSingular, "estudies"},
                                {Persona.ThirdSingular, "estudie"},
                                {Persona.FirstPlural, "estudiemos"},
                                {Persona.SecondPlural, "estudiéis"},
                                {Persona.ThirdPlural, "estudien"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "imperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "estudiara"},
                                {Persona.SecondSingular, "estudiaras"},
                                {Persona.ThirdSingular, "estudiara"},
                                {Persona.FirstPlural, "estudiáramos"},
                                {Persona.SecondPlural, "estudiarais"},
                                {Persona.ThirdPlural, "estudiaran"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "futuro"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "estudiare"},
                                {Persona.SecondSingular, "estudiares"},
                                {Persona.ThirdSingular, "estudiare"},
                                {Persona.FirstPlural, "estudiáremos"},
                                {Persona.SecondPlural, "estudiareis"},
                                {Persona.ThirdPlural, "estudiaren"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "presente perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "haya estudiado"},
                                {Persona.SecondSingular, "hayas estudiado"},
                                {Persona.ThirdSingular, "haya estudiado"},
                                {Persona.FirstPlural, "hayamos estudiado"},
                                {Persona.SecondPlural, "hayáis estudiado"},
                                {Persona.ThirdPlural, "hayan estudiado"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "futuro perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hubiere estudiado"},
                                {Persona.SecondSingular, "hubieres estudiado"},
                                {Persona.ThirdSingular, "hubiere estudiado"},
                                {Persona.FirstPlural, "hubiéremos estudiado"},
                                {Persona.SecondPlural, "hubiereis estudiado"},
                                {Persona.ThirdPlural, "hubieren estudiado"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "pluscuamperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hubiera estudiado"},
                                {Persona.SecondSingular, "hubieras estudiado"},
                                {Persona.ThirdSingular, "hubiera estudiado"},
                                {Persona.FirstPlural, "hubiéramos estudiado"},
                                {Persona.SecondPlural, "hubierais estudiado"},
                                {Persona.ThirdPlural, "hubieran estudiado"}
                            }
                        },

                        {
                            new MoodAndTense("imperativo afirmativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "-"},
                                {Persona.SecondSingular, "estudia"},
                                {Persona.ThirdSingular, "estudiad"},
                                {Persona.FirstPlural, "-"},
                                {Persona.SecondPlural, "estudie"},
                                {Persona.ThirdPlural, "estudien"}
                            }
                        },

                        {
                            new MoodAndTense("imperativo negativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "-"},
                                {Persona.SecondSingular, "no estudies"},
                                {Persona.ThirdSingular, "no estudiéis"},
                                {Persona.FirstPlural, "-"},
                                {Persona.SecondPlural, "no estudie"},
                                {Persona.ThirdPlural, "no estudien"}
                            }
                        },

                        {
                            new MoodAndTense("infinitivo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "estudiar"},
                                {Persona.SecondSingular, "estudiar"},
                                {Persona.ThirdSingular, "estudiar"},
                                {Persona.FirstPlural, "estudiar"},
                                {Persona.SecondPlural, "estudiar"},
                                {Persona.ThirdPlural, "estudiar"}
                            }
                        },

                        {
                            new MoodAndTense("gerundio", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "estudiando"},
                                {Persona.SecondSingular, "estudiando"},
                                {Persona.ThirdSingular, "estudiando"},
                                {Persona.FirstPlural, "estudiando"},
                                {Persona.SecondPlural, "estudiando"},
                                {Persona.ThirdPlural, "estudiando"}
                            }
                        },

                        {
                            new MoodAndTense("participio", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "estudiado"},
                                {Persona.SecondSingular, "estudiado"},
                                {Persona.ThirdSingular, "estudiado"},
                                {Persona.FirstPlural, "estudiado"},
                                {Persona.SecondPlural, "estudiado"},
                                {Persona.ThirdPlural, "estudiado"}
                            }
                        }
                    }
                },

                {
                    "ser", new Dictionary<MoodAndTense, Dictionary<Persona, string>>
                    {
                        {
                            new MoodAndTense("indicativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "soy"},
                                {Persona.SecondSingular, "eres"},
                                {Persona.ThirdSingular, "es"},
                                {Persona.FirstPlural, "somos"},
                                {Persona.SecondPlural, "sois"},
                                {Persona.ThirdPlural, "son"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "futuro"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "seré"},
                                {Persona.SecondSingular, "serás"},
                                {Persona.ThirdSingular, "será"},
                                {Persona.FirstPlural, "seremos"},
                                {Persona.SecondPlural, "seréis"},
                                {Persona.ThirdPlural, "serán"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "imperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "era"},
                                {Persona.SecondSingular, "eras"},
                                {Persona.ThirdSingular, "era"},
                                {Persona.FirstPlural, "éramos"},
                                {Persona.SecondPlural, "erais"},
                                {Persona.ThirdPlural, "eran"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pretérito"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "fui"},
                                {Persona.SecondSingular, "fuiste"},
                                {Persona.ThirdSingular, "fue"},
                                {Persona.FirstPlural, "fuimos"},
                                {Persona.SecondPlural, "fuisteis"},
                                {Persona.ThirdPlural, "fueron"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "condicional"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "sería"},
                                {Persona.SecondSingular, "serías"},
                                {Persona.ThirdSingular, "sería"},
                                {Persona.FirstPlural, "seríamos"},
                                {Persona.SecondPlural, "seríais"},
                                {Persona.ThirdPlural, "serían"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "presente perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "he sido"},
                                {Persona.SecondSingular, "has sido"},
                                {Persona.ThirdSingular, "ha sido"},
                                {Persona.FirstPlural, "hemos sido"},
                                {Persona.SecondPlural, "habéis sido"},
                                {Persona.ThirdPlural, "han sido"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "futuro perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "habré sido"},
                                {Persona.SecondSingular, "habrás sido"},
                                {Persona.ThirdSingular, "habrá sido"},
                                {Persona.FirstPlural, "habremos sido"},
                                {Persona.SecondPlural, "habréis sido"},
                                {Persona.ThirdPlural, "habrán sido"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pluscuamperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "había sido"},
                                {Persona.SecondSingular, "habías sido"},
                                {Persona.ThirdSingular, "había sido"},
                                {Persona.FirstPlural, "habíamos sido"},
                                {Persona.SecondPlural, "habíais sido"},
                                {Persona.ThirdPlural, "habían sido"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pretérito anterior"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hube sido"},
                                {Persona.SecondSingular, "hubiste sido"},
                                {Persona.ThirdSingular, "hubo sido"},
                                {Persona.FirstPlural, "hubimos sido"},
                                {Persona.SecondPlural, "hubisteis sido"},
                                {Persona.ThirdPlural, "hubieron sido"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "condicional perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "habría sido"},
                                {Persona.SecondSingular, "habrías sido"},
                                {Persona.ThirdSingular, "habría sido"},
                                {Persona.FirstPlural, "habríamos sido"},
                                {Persona.SecondPlural, "habríais sido"},
                                {Persona.ThirdPlural, "habrían sido"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "sea"},
                                {Persona.SecondSingular, "seas"},
                                {Persona.ThirdSingular, "sea"},
                                {Persona.FirstPlural, "seamos"},
                                {Persona.SecondPlural, "seáis"},
                                {Persona.ThirdPlural, "sean"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "imperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "fuera"},
                                {Persona.SecondSingular, "fueras"},
                                {Persona.ThirdSingular, "fuera"},
                                {Persona.FirstPlural, "fuéramos"},
                                {Persona.SecondPlural, "fuerais"},
                                {Persona.ThirdPlural, "fueran"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "futuro"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "fuere"},
                                {Persona.SecondSingular, "fueres"},
                                {Persona.ThirdSingular, "fuere"},
                                {Persona.FirstPlural, "fuéremos"},
                                {Persona.SecondPlural, "fuereis"},
                                {Persona.ThirdPlural, "fueren"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "presente perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "haya sido"},
                                {Persona.SecondSingular, "hayas sido"},
                                {Persona.ThirdSingular, "haya sido"},
                                {Persona.FirstPlural, "hayamos sido"},
                                {Persona.SecondPlural, "hayáis sido"},
                                {Persona.ThirdPlural, "hayan sido"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "futuro perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hubiere sido"},
                                {Persona.SecondSingular, "hubieres sido"},
                                {Persona.ThirdSingular, "hubiere sido"},
                                {Persona.FirstPlural, "hubiéremos sido"},
                                {Persona.SecondPlural, "hubiereis sido"},
                                {Persona.ThirdPlural, "hubieren sido"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "pluscuamperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hubiera sido"},
                                {Persona.SecondSingular, "hubieras sido"},
                                {Persona.ThirdSingular, "hubiera sido"},
                                {Persona.FirstPlural, "hubiéramos sido"},
                                {Persona.SecondPlural, "hubierais sido"},
                                {Persona.ThirdPlural, "hubieran sido"}
                            }
                        },

                        {
                            new MoodAndTense("imperativo afirmativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "-"},
                                {Persona.SecondSingular, "sé"},
                                {Persona.ThirdSingular, "sed"},
                                {Persona.FirstPlural, "-"},
                                {Persona.SecondPlural, "sea"},
                                {Persona.ThirdPlural, "sean"}
                            }
                        },

                        {
                            new MoodAndTense("imperativo negativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "-"},
                                {Persona.SecondSingular, "no seas"},
                                {Persona.ThirdSingular, "no seáis"},
                                {Persona.FirstPlural, "-"},
                                {Persona.SecondPlural, "no sea"},
                                {Persona.ThirdPlural, "no sean"}
                            }
                        },

                        {
                            new MoodAndTense("infinitivo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "ser"},
                                {Persona.SecondSingular, "ser"},
                                {Persona.ThirdSingular, "ser"},
                                {Persona.FirstPlural, "ser"},
                                {Persona.SecondPlural, "ser"},
                                {Persona.ThirdPlural, "ser"}
                            }
                        },

                        {
                            new MoodAndTense("gerundio", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "siendo"},
                                {Persona.SecondSingular, "siendo"},
                                {Persona.ThirdSingular, "siendo"},
                                {Persona.FirstPlural, "siendo"},
                                {Persona.SecondPlural, "siendo"},
                                {Persona.ThirdPlural, "siendo"}
                            }
                        },

                        {
                            new MoodAndTense("participio", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "sido"},
                                {Persona.SecondSingular, "sido"},
                                {Persona.ThirdSingular, "sido"},
                                {Persona.FirstPlural, "sido"},
                                {Persona.SecondPlural, "sido"},
                                {Persona.ThirdPlural, "sido"}
                            }
                        }
                    }
                },

                {
                    "estar", new Dictionary<MoodAndTense, Dictionary<Persona, string>>
                    {
                        {
                            new MoodAndTense("indicativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "estoy"},
                                {Persona.SecondSingular, "estás"},
                                {Persona.ThirdSingular, "está"},
                                {Persona.FirstPlural, "estamos"},
                                {Persona.SecondPlural, "estáis"},
                                {Persona.ThirdPlural, "están"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "futuro"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "estaré"},
                                {Persona.SecondSingular, "estarás"},
                                {Persona.ThirdSingular, "estará"},
                                {Persona.FirstPlural, "estaremos"},
                                {Persona.SecondPlural, "estaréis"},
                                {Persona.ThirdPlural, "estarán"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "imperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "estaba"},
                                {Persona.SecondSingular, "estabas"},
                                {Persona.ThirdSingular, "estaba"},
                                {Persona.FirstPlural, "estábamos"},
                                {Persona.SecondPlural, "estabais"},
                                {Persona.ThirdPlural, "estaban"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pretérito"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "estuve"},
                                {Persona.SecondSingular, "estuviste"},
                                {Persona.ThirdSingular, "estuvo"},
                                {Persona.FirstPlural, "estuvimos"},
                                {Persona.SecondPlural, "estuvisteis"},
                                {Persona.ThirdPlural, "estuvieron"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "condicional"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "estaría"},
                                {Persona.SecondSingular, "estarías"},
                                {Persona.ThirdSingular, "estaría"},
                                {Persona.FirstPlural, "estaríamos"},
                                {Persona.SecondPlural, "estaríais"},
                                {Persona.ThirdPlural, "estarían"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "presente perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "he estado"},
                                {Persona.SecondSingular, "has estado"},
                                {Persona.ThirdSingular, "ha estado"},
                                {Persona.FirstPlural, "hemos estado"},
                                {Persona.SecondPlural, "habéis estado"},
                                {Persona.ThirdPlural, "han estado"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "futuro perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "habré estado"},
                                {Persona.SecondSingular, "habrás estado"},
                                {Persona.ThirdSingular, "habrá estado"},
                                {Persona.FirstPlural, "habremos estado"},
                                {Persona.SecondPlural, "habréis estado"},
                                {Persona.ThirdPlural, "habrán estado"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pluscuamperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "había estado"},
                                {Persona.SecondSingular, "habías estado"},
                                {Persona.ThirdSingular, "había estado"},
                                {Persona.FirstPlural, "habíamos estado"},
                                {Persona.SecondPlural, "habíais estado"},
                                {Persona.ThirdPlural, "habían estado"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pretérito anterior"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hube estado"},
                                {Persona.SecondSingular, "hubiste estado"},
                                {Persona.ThirdSingular, "hubo estado"},
                                {Persona.FirstPlural, "hubimos estado"},
                                {Persona.SecondPlural, "hubisteis estado"},
                                {Persona.ThirdPlural, "hubieron estado"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "condicional perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "habría estado"},
                                {Persona.SecondSingular, "habrías estado"},
                                {Persona.ThirdSingular, "habría estado"},
                                {Persona.FirstPlural, "habríamos estado"},
                                {Persona.SecondPlural, "habríais estado"},
                                {Persona.ThirdPlural, "habrían estado"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "esté"},
                                {Persona.SecondSingular, "estés"},
                                {Persona.ThirdSingular, "esté"},
                                {Persona.FirstPlural, "estemos"},
                                {Persona.SecondPlural, "estéis"},
                                {Persona.ThirdPlural, "estén"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "imperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "estuviera"},
                                {Persona.SecondSingular, "estuvieras"},
                                {Persona.ThirdSingular, "estuviera"},
                                {Persona.FirstPlural, "estuviéramos"},
                                {Persona.SecondPlural, "estuvierais"},
                                {Persona.ThirdPlural, "estuvieran"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "futuro"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "estuviere"},
                                {Persona.SecondSingular, "estuvieres"},
                                {Persona.ThirdSingular, "estuviere"},
                                {Persona.FirstPlural, "estuviéremos"},
                                {Persona.SecondPlural, "estuviereis"},
                                {Persona.ThirdPlural, "estuvieren"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "presente perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "haya estado"},
                                {Persona.SecondSingular, "hayas estado"},
                                {Persona.ThirdSingular, "haya estado"},
                                {Persona.FirstPlural, "hayamos estado"},
                                {Persona.SecondPlural, "hayáis estado"},
                                {Persona.ThirdPlural, "hayan estado"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "futuro perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hubiere estado"},
                                {Persona.SecondSingular, "hubieres estado"},
                                {Persona.ThirdSingular, "hubiere estado"},
                                {Persona.FirstPlural, "hubiéremos estado"},
                                {Persona.SecondPlural, "hubiereis estado"},
                                {Persona.ThirdPlural, "hubieren estado"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "pluscuamperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hubiera estado"},
                                {Persona.SecondSingular, "hubieras estado"},
                                {Persona.ThirdSingular, "hubiera estado"},
                                {Persona.FirstPlural, "hubiéramos estado"},
                                {Persona.SecondPlural, "hubierais estado"},
                                {Persona.ThirdPlural, "hubieran estado"}
                            }
                        },

                        {
                            new MoodAndTense("imperativo afirmativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "-"},
                                {Persona.SecondSingular, "está"},
                                {Persona.ThirdSingular, "estad"},
                                {Persona.FirstPlural, "-"},
                                {Persona.SecondPlural, "esté"},
                                {Persona.ThirdPlural, "estén"}
                            }
                        },

                        {
                            new MoodAndTense("imperativo negativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "-"},
                                {Persona.SecondSingular, "no estés"},
                                {Persona.ThirdSingular, "no estéis"},
                                {Persona.FirstPlural, "-"},
                                {Persona.SecondPlural, "no esté"},
                                {Persona.ThirdPlural, "no estén"}
                            }
                        },

                        {
                            new MoodAndTense("infinitivo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "estar"},
                                {Persona.SecondSingular, "estar"},
                                {Persona.ThirdSingular, "estar"},
                                {Persona.FirstPlural, "estar"},
                                {Persona.SecondPlural, "estar"},
                                {Persona.ThirdPlural, "estar"}
                            }
                        },

                        {
                            new MoodAndTense("gerundio", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "estando"},
                                {Persona.SecondSingular, "estando"},
                                {Persona.ThirdSingular, "estando"},
                                {Persona.FirstPlural, "estando"},
                                {Persona.SecondPlural, "estando"},
                                {Persona.ThirdPlural, "estando"}
                            }
                        },

                        {
                            new MoodAndTense("participio", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "estado"},
                                {Persona.SecondSingular, "estado"},
                                {Persona.ThirdSingular, "estado"},
                                {Persona.FirstPlural, "estado"},
                                {Persona.SecondPlural, "estado"},
                                {Persona.ThirdPlural, "estado"}
                            }
                        }
                    }
                },

                {
                    "ir", new Dictionary<MoodAndTense, Dictionary<Persona, string>>
                    {
                        {
                            new MoodAndTense("indicativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "voy"},
                                {Persona.SecondSingular, "vas"},
                                {Persona.ThirdSingular, "va"},
                                {Persona.FirstPlural, "vamos"},
                                {Persona.SecondPlural, "vais"},
                                {Persona.ThirdPlural, "van"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "futuro"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "iré"},
                                {Persona.SecondSingular, "irás"},
                                {Persona.ThirdSingular, "irá"},
                                {Persona.FirstPlural, "iremos"},
                                {Persona.SecondPlural, "iréis"},
                                {Persona.ThirdPlural, "irán"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "imperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "iba"},
                                {Persona.SecondSingular, "ibas"},
                                {Persona.ThirdSingular, "iba"},
                                {Persona.FirstPlural, "íbamos"},
                                {Persona.SecondPlural, "ibais"},
                                {Persona.ThirdPlural, "iban"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pretérito"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "fui"},
                                {Persona.SecondSingular, "fuiste"},
                                {Persona.ThirdSingular, "fue"},
                                {Persona.FirstPlural, "fuimos"},
                                {Persona.SecondPlural, "fuisteis"},
                                {Persona.ThirdPlural, "fueron"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "condicional"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "iría"},
                                {Persona.SecondSingular, "irías"},
                                {Persona.ThirdSingular, "iría"},
                                {Persona.FirstPlural, "iríamos"},
                                {Persona.SecondPlural, "iríais"},
                                {Persona.ThirdPlural, "irían"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "presente perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "he ido"},
                                {Persona.SecondSingular, "has ido"},
                                {Persona.ThirdSingular, "ha ido"},
                                {Persona.FirstPlural, "hemos ido"},
                                {Persona.SecondPlural, "habéis ido"},
                                {Persona.ThirdPlural, "han ido"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "futuro perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "habré ido"},
                                {Persona.SecondSingular, "habrás ido"},
                                {Persona.ThirdSingular, "habrá ido"},
                                {Persona.FirstPlural, "habremos ido"},
                                {Persona.SecondPlural, "habréis ido"},
                                {Persona.ThirdPlural, "habrán ido"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pluscuamperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "había ido"},
                                {Persona.SecondSingular, "habías ido"},
                                {Persona.ThirdSingular, "había ido"},
                                {Persona.FirstPlural, "habíamos ido"},
                                {Persona.SecondPlural, "habíais ido"},
                                {Persona.ThirdPlural, "habían ido"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pretérito anterior"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hube ido"},
                                {Persona.SecondSingular, "hubiste ido"},
                                {Persona.ThirdSingular, "hubo ido"},
                                {Persona.FirstPlural, "hubimos ido"},
                                {Persona.SecondPlural, "hubisteis ido"},
                                {Persona.ThirdPlural, "hubieron ido"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "condicional perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "habría ido"},
                                {Persona.SecondSingular, "habrías ido"},
                                {Persona.ThirdSingular, "habría ido"},
                                {Persona.FirstPlural, "habríamos ido"},
                                {Persona.SecondPlural, "habríais ido"},
                                {Persona.ThirdPlural, "habrían ido"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "vaya"},
                                {Persona.SecondSingular, "vayas"},
                                {Persona.ThirdSingular, "vaya"},
                                {Persona.FirstPlural, "vayamos"},
                                {Persona.SecondPlural, "vayáis"},
                                {Persona.ThirdPlural, "vayan"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "imperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "fuera"},
                                {Persona.SecondSingular, "fueras"},
                                {Persona.ThirdSingular, "fuera"},
                                {Persona.FirstPlural, "fuéramos"},
                                {Persona.SecondPlural, "fuerais"},
                                {Persona.ThirdPlural, "fueran"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "futuro"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "fuere"},
                                {Persona.SecondSingular, "fueres"},
                                {Persona.ThirdSingular, "fuere"},
                                {Persona.FirstPlural, "fuéremos"},
                                {Persona.SecondPlural, "fuereis"},
                                {Persona.ThirdPlural, "fueren"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "presente perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "haya ido"},
                                {Persona.SecondSingular, "hayas ido"},
                                {Persona.ThirdSingular, "haya ido"},
                                {Persona.FirstPlural, "hayamos ido"},
                                {Persona.SecondPlural, "hayáis ido"},
                                {Persona.ThirdPlural, "hayan ido"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "futuro perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hubiere ido"},
                                {Persona.SecondSingular, "hubieres ido"},
                                {Persona.ThirdSingular, "hubiere ido"},
                                {Persona.FirstPlural, "hubiéremos ido"},
                                {Persona.SecondPlural, "hubiereis ido"},
                                {Persona.ThirdPlural, "hubieren ido"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "pluscuamperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hubiera ido"},
                                {Persona.SecondSingular, "hubieras ido"},
                                {Persona.ThirdSingular, "hubiera ido"},
                                {Persona.FirstPlural, "hubiéramos ido"},
                                {Persona.SecondPlural, "hubierais ido"},
                                {Persona.ThirdPlural, "hubieran ido"}
                            }
                        },

                        {
                            new MoodAndTense("imperativo afirmativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "-"},
                                {Persona.SecondSingular, "ve"},
                                {Persona.ThirdSingular, "id"},
                                {Persona.FirstPlural, "-"},
                                {Persona.SecondPlural, "vaya"},
                                {Persona.ThirdPlural, "vayan"}
                            }
                        },

                        {
                            new MoodAndTense("imperativo negativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "-"},
                                {Persona.SecondSingular, "no vayas"},
                                {Persona.ThirdSingular, "no vayáis"},
                                {Persona.FirstPlural, "-"},
                                {Persona.SecondPlural, "no vaya"},
                                {Persona.ThirdPlural, "no vayan"}
                            }
                        },

                        {
                            new MoodAndTense("infinitivo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "ir"},
                                {Persona.SecondSingular, "ir"},
                                {Persona.ThirdSingular, "ir"},
                                {Persona.FirstPlural, "ir"},
                                {Persona.SecondPlural, "ir"},
                                {Persona.ThirdPlural, "ir"}
                            }
                        },

                        {
                            new MoodAndTense("gerundio", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "yendo"},
                                {Persona.SecondSingular, "yendo"},
                                {Persona.ThirdSingular, "yendo"},
                                {Persona.FirstPlural, "yendo"},
                                {Persona.SecondPlural, "yendo"},
                                {Persona.ThirdPlural, "yendo"}
                            }
                        },

                        {
                            new MoodAndTense("participio", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "ido"},
                                {Persona.SecondSingular, "ido"},
                                {Persona.ThirdSingular, "ido"},
                                {Persona.FirstPlural, "ido"},
                                {Persona.SecondPlural, "ido"},
                                {Persona.ThirdPlural, "ido"}
                            }
                        }
                    }
                },

                {
                    "tener", new Dictionary<MoodAndTense, Dictionary<Persona, string>>
                    {
                        {
                            new MoodAndTense("indicativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "tengo"},
                                {Persona.SecondSingular, "tienes"},
                                {Persona.ThirdSingular, "tiene"},
                                {Persona.FirstPlural, "tenemos"},
                                {Persona.SecondPlural, "tenéis"},
                                {Persona.ThirdPlural, "tienen"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "futuro"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "tendré"},
                                {Persona.SecondSingular, "tendrás"},
                                {Persona.ThirdSingular, "tendrá"},
                                {Persona.FirstPlural, "tendremos"},
                                {Persona.SecondPlural, "tendréis"},
                                {Persona.ThirdPlural, "tendrán"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "imperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "tenía"},
                                {Persona.SecondSingular, "tenías"},
                                {Persona.ThirdSingular, "tenía"},
                                {Persona.FirstPlural, "teníamos"},
                                {Persona.SecondPlural, "teníais"},
                                {Persona.ThirdPlural, "tenían"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pretérito"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "tuve"},
                                {Persona.SecondSingular, "tuviste"},
                                {Persona.ThirdSingular, "tuvo"},
                                {Persona.FirstPlural, "tuvimos"},
                                {Persona.SecondPlural, "tuvisteis"},
                                {Persona.ThirdPlural, "tuvieron"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "condicional"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "tendría"},
                                {Persona.SecondSingular, "tendrías"},
                                {Persona.ThirdSingular, "tendría"},
                                {Persona.FirstPlural, "tendríamos"},
                                {Persona.SecondPlural, "tendríais"},
                                {Persona.ThirdPlural, "tendrían"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "presente perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "he tenido"},
                                {Persona.SecondSingular, "has tenido"},
                                {Persona.ThirdSingular, "ha tenido"},
                                {Persona.FirstPlural, "hemos tenido"},
                                {Persona.SecondPlural, "habéis tenido"},
                                {Persona.ThirdPlural, "han tenido"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "futuro perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "habré tenido"},
                                {Persona.SecondSingular, "habrás tenido"},
                                {Persona.ThirdSingular, "habrá tenido"},
                                {Persona.FirstPlural, "habremos tenido"},
                                {Persona.SecondPlural, "habréis tenido"},
                                {Persona.ThirdPlural, "habrán tenido"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pluscuamperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "había tenido"},
                                {Persona.SecondSingular, "habías tenido"},
                                {Persona.ThirdSingular, "había tenido"},
                                {Persona.FirstPlural, "habíamos tenido"},
                                {Persona.SecondPlural, "habíais tenido"},
                                {Persona.ThirdPlural, "habían tenido"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pretérito anterior"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hube tenido"},
                                {Persona.SecondSingular, "hubiste tenido"},
                                {Persona.ThirdSingular, "hubo tenido"},
                                {Persona.FirstPlural, "hubimos tenido"},
                                {Persona.SecondPlural, "hubisteis tenido"},
                                {Persona.ThirdPlural, "hubieron tenido"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "condicional perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "habría tenido"},
                                {Persona.SecondSingular, "habrías tenido"},
                                {Persona.ThirdSingular, "habría tenido"},
                                {Persona.FirstPlural, "habríamos tenido"},
                                {Persona.SecondPlural, "habríais tenido"},
                                {Persona.ThirdPlural, "habrían tenido"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "tenga"},
                                {Persona.SecondSingular, "tengas"},
                                {Persona.ThirdSingular, "tenga"},
                                {Persona.FirstPlural, "tengamos"},
                                {Persona.SecondPlural, "tengáis"},
                                {Persona.ThirdPlural, "tengan"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "imperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "tuviera"},
                                {Persona.SecondSingular, "tuvieras"},
                                {Persona.ThirdSingular, "tuviera"},
                                {Persona.FirstPlural, "tuviéramos"},
                                {Persona.SecondPlural, "tuvierais"},
                                {Persona.ThirdPlural, "tuvieran"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "futuro"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "tuviere"},
                                {Persona.SecondSingular, "tuvieres"},
                                {Persona.ThirdSingular, "tuviere"},
                                {Persona.FirstPlural, "tuviéremos"},
                                {Persona.SecondPlural, "tuviereis"},
                                {Persona.ThirdPlural, "tuvieren"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "presente perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "haya tenido"},
                                {Persona.SecondSingular, "hayas tenido"},
                                {Persona.ThirdSingular, "haya tenido"},
                                {Persona.FirstPlural, "hayamos tenido"},
                                {Persona.SecondPlural, "hayáis tenido"},
                                {Persona.ThirdPlural, "hayan tenido"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "futuro perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hubiere tenido"},
                                {Persona.SecondSingular, "hubieres tenido"},
                                {Persona.ThirdSingular, "hubiere tenido"},
                                {Persona.FirstPlural, "hubiéremos tenido"},
                                {Persona.SecondPlural, "hubiereis tenido"},
                                {Persona.ThirdPlural, "hubieren tenido"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "pluscuamperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hubiera tenido"},
                                {Persona.SecondSingular, "hubieras tenido"},
                                {Persona.ThirdSingular, "hubiera tenido"},
                                {Persona.FirstPlural, "hubiéramos tenido"},
                                {Persona.SecondPlural, "hubierais tenido"},
                                {Persona.ThirdPlural, "hubieran tenido"}
                            }
                        },

                        {
                            new MoodAndTense("imperativo afirmativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "-"},
                                {Persona.SecondSingular, "ten"},
                                {Persona.ThirdSingular, "tened"},
                                {Persona.FirstPlural, "-"},
                                {Persona.SecondPlural, "tenga"},
                                {Persona.ThirdPlural, "tengan"}
                            }
                        },

                        {
                            new MoodAndTense("imperativo negativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "-"},
                                {Persona.SecondSingular, "no tengas"},
                                {Persona.ThirdSingular, "no tengáis"},
                                {Persona.FirstPlural, "-"},
                                {Persona.SecondPlural, "no tenga"},
                                {Persona.ThirdPlural, "no tengan"}
                            }
                        },

                        {
                            new MoodAndTense("infinitivo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "tener"},
                                {Persona.SecondSingular, "tener"},
                                {Persona.ThirdSingular, "tener"},
                                {Persona.FirstPlural, "tener"},
                                {Persona.SecondPlural, "tener"},
                                {Persona.ThirdPlural, "tener"}
                            }
                        },

                        {
                            new MoodAndTense("gerundio", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "teniendo"},
                                {Persona.SecondSingular, "teniendo"},
                                {Persona.ThirdSingular, "teniendo"},
                                {Persona.FirstPlural, "teniendo"},
                                {Persona.SecondPlural, "teniendo"},
                                {Persona.ThirdPlural, "teniendo"}
                            }
                        },

                        {
                            new MoodAndTense("participio", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "tenido"},
                                {Persona.SecondSingular, "tenido"},
                                {Persona.ThirdSingular, "tenido"},
                                {Persona.FirstPlural, "tenido"},
                                {Persona.SecondPlural, "tenido"},
                                {Persona.ThirdPlural, "tenido"}
                            }
                        }
                    }
                },

                {
                    "hacer", new Dictionary<MoodAndTense, Dictionary<Persona, string>>
                    {
                        {
                            new MoodAndTense("indicativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hago"},
                                {Persona.SecondSingular, "haces"},
                                {Persona.ThirdSingular, "hace"},
                                {Persona.FirstPlural, "hacemos"},
                                {Persona.SecondPlural, "hacéis"},
                                {Persona.ThirdPlural, "hacen"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "futuro"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "haré"},
                                {Persona.SecondSingular, "harás"},
                                {Persona.ThirdSingular, "hará"},
                                {Persona.FirstPlural, "haremos"},
                                {Persona.SecondPlural, "haréis"},
                                {Persona.ThirdPlural, "harán"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "imperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hacía"},
                                {Persona.SecondSingular, "hacías"},
                                {Persona.ThirdSingular, "hacía"},
                                {Persona.FirstPlural, "hacíamos"},
                                {Persona.SecondPlural, "hacíais"},
                                {Persona.ThirdPlural, "hacían"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pretérito"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hice"},
                                {Persona.SecondSingular, "hiciste"},
                                {Persona.ThirdSingular, "hizo"},
                                {Persona.FirstPlural, "hicimos"},
                                {Persona.SecondPlural, "hicisteis"},
                                {Persona.ThirdPlural, "hicieron"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "condicional"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "haría"},
                                {Persona.SecondSingular, "harías"},
                                {Persona.ThirdSingular, "haría"},
                                {Persona.FirstPlural, "haríamos"},
                                {Persona.SecondPlural, "haríais"},
                                {Persona.ThirdPlural, "harían"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "presente perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "he hecho"},
                                {Persona.SecondSingular, "has hecho"},
                                {Persona.ThirdSingular, "ha hecho"},
                                {Persona.FirstPlural, "hemos hecho"},
                                {Persona.SecondPlural, "habéis hecho"},
                                {Persona.ThirdPlural, "han hecho"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "futuro perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "habré hecho"},
                                {Persona.SecondSingular, "habrás hecho"},
                                {Persona.ThirdSingular, "habrá hecho"},
                                {Persona.FirstPlural, "habremos hecho"},
                                {Persona.SecondPlural, "habréis hecho"},
                                {Persona.ThirdPlural, "habrán hecho"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pluscuamperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "había hecho"},
                                {Persona.SecondSingular, "habías hecho"},
                                {Persona.ThirdSingular, "había hecho"},
                                {Persona.FirstPlural, "habíamos hecho"},
                                {Persona.SecondPlural, "habíais hecho"},
                                {Persona.ThirdPlural, "habían hecho"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "pretérito anterior"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hube hecho"},
                                {Persona.SecondSingular, "hubiste hecho"},
                                {Persona.ThirdSingular, "hubo hecho"},
                                {Persona.FirstPlural, "hubimos hecho"},
                                {Persona.SecondPlural, "hubisteis hecho"},
                                {Persona.ThirdPlural, "hubieron hecho"}
                            }
                        },

                        {
                            new MoodAndTense("indicativo", "condicional perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "habría hecho"},
                                {Persona.SecondSingular, "habrías hecho"},
                                {Persona.ThirdSingular, "habría hecho"},
                                {Persona.FirstPlural, "habríamos hecho"},
                                {Persona.SecondPlural, "habríais hecho"},
                                {Persona.ThirdPlural, "habrían hecho"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "haga"},
                                {Persona.SecondSingular, "hagas"},
                                {Persona.ThirdSingular, "haga"},
                                {Persona.FirstPlural, "hagamos"},
                                {Persona.SecondPlural, "hagáis"},
                                {Persona.ThirdPlural, "hagan"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "imperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hiciera"},
                                {Persona.SecondSingular, "hicieras"},
                                {Persona.ThirdSingular, "hiciera"},
                                {Persona.FirstPlural, "hiciéramos"},
                                {Persona.SecondPlural, "hicierais"},
                                {Persona.ThirdPlural, "hicieran"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "futuro"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hiciere"},
                                {Persona.SecondSingular, "hicieres"},
                                {Persona.ThirdSingular, "hiciere"},
                                {Persona.FirstPlural, "hiciéremos"},
                                {Persona.SecondPlural, "hiciereis"},
                                {Persona.ThirdPlural, "hicieren"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "presente perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "haya hecho"},
                                {Persona.SecondSingular, "hayas hecho"},
                                {Persona.ThirdSingular, "haya hecho"},
                                {Persona.FirstPlural, "hayamos hecho"},
                                {Persona.SecondPlural, "hayáis hecho"},
                                {Persona.ThirdPlural, "hayan hecho"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "futuro perfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hubiere hecho"},
                                {Persona.SecondSingular, "hubieres hecho"},
                                {Persona.ThirdSingular, "hubiere hecho"},
                                {Persona.FirstPlural, "hubiéremos hecho"},
                                {Persona.SecondPlural, "hubiereis hecho"},
                                {Persona.ThirdPlural, "hubieren hecho"}
                            }
                        },

                        {
                            new MoodAndTense("subjuntivo", "pluscuamperfecto"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hubiera hecho"},
                                {Persona.SecondSingular, "hubieras hecho"},
                                {Persona.ThirdSingular, "hubiera hecho"},
                                {Persona.FirstPlural, "hubiéramos hecho"},
                                {Persona.SecondPlural, "hubierais hecho"},
                                {Persona.ThirdPlural, "hubieran hecho"}
                            }
                        },

                        {
                            new MoodAndTense("imperativo afirmativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "-"},
                                {Persona.SecondSingular, "haz"},
                                {Persona.ThirdSingular, "haced"},
                                {Persona.FirstPlural, "-"},
                                {Persona.SecondPlural, "haga"},
                                {Persona.ThirdPlural, "hagan"}
                            }
                        },

                        {
                            new MoodAndTense("imperativo negativo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "-"},
                                {Persona.SecondSingular, "no hagas"},
                                {Persona.ThirdSingular, "no hagáis"},
                                {Persona.FirstPlural, "-"},
                                {Persona.SecondPlural, "no haga"},
                                {Persona.ThirdPlural, "no hagan"}
                            }
                        },

                        {
                            new MoodAndTense("infinitivo", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hacer"},
                                {Persona.SecondSingular, "hacer"},
                                {Persona.ThirdSingular, "hacer"},
                                {Persona.FirstPlural, "hacer"},
                                {Persona.SecondPlural, "hacer"},
                                {Persona.ThirdPlural, "hacer"}
                            }
                        },

                        {
                            new MoodAndTense("gerundio", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "haciendo"},
                                {Persona.SecondSingular, "haciendo"},
                                {Persona.ThirdSingular, "haciendo"},
                                {Persona.FirstPlural, "haciendo"},
                                {Persona.SecondPlural, "haciendo"},
                                {Persona.ThirdPlural, "haciendo"}
                            }
                        },

                        {
                            new MoodAndTense("participio", "presente"), new Dictionary<Persona, string>
                            {
                                {Persona.FirstSingular, "hecho"},
                                {Persona.SecondSingular, "hecho"},
                                {Persona.ThirdSingular, "hecho"},
                                {Persona.FirstPlural, "hecho"},
                                {Persona.SecondPlural, "hecho"},
                                {Persona.ThirdPlural, "hecho"}
                            }
                        }
                    }
                }
            };

            // Gives the set of mood-and-tense pairs this conjugator claims to handle. Table keys
            // are matched against it with Contains, so the match depends on how MoodAndTense
            // defines equality: two separately constructed pairs with the same mood and tense text
            // only count as the same if that type compares by value. The table keys are spelled in
            // Spanish with accents, for example "pretérito anterior", and must match the
            // conjugator's spelling character for character to be tested.
            var validMoodsAndTenses = verbConjugator.GetValidMoodsAndTenses();

            // The outer loop walks the ten verbs in the table: regular -ar, -er and -ir verbs such
            // as "hablar", "comer" and "vivir", and irregular ones such as "ser", "ir" and
            // "hacer". Each verb lists the same twenty-one mood-and-tense tables of six personas,
            // so a run that supports every pair makes 10 × 21 × 6 = 1260 comparisons. Building the
            // table uses Dictionary.Add under the collection initializer, so a repeated verb, pair
            // or persona key would throw ArgumentException before any test runs.
            foreach (var verb in verbConjugations)
            {
                // The dictionary key is the infinitive itself, and it is passed unchanged to
                // ConjugateVerb, so the conjugator receives exactly the spelling written in the
                // table, for example "ir" or "estudiar".
                var verbName = verb.Key;
                // Iterates every mood-and-tense table listed for this verb, including the
                // non-finite ones such as "infinitivo", "gerundio" and "participio", which the
                // table keys under the tense "presente" with the same form repeated for all six
                // personas.
                foreach (var moodAndTenseConjugations in verb.Value)
                {
                    // The pair object taken from the table key is the same one passed to
                    // ConjugateVerb and printed in failure messages, so its Mood and Tense text
                    // appears verbatim in the report.
                    var moodAndTense = moodAndTenseConjugations.Key;
                    // Entries whose pair is not reported as supported are skipped silently: they
                    // add nothing to totalTests, produce no failure line and do not cause the
                    // method to throw. This lets the table hold forms for pairs the conjugator
                    // does not offer without breaking the run, but it also means such entries are
                    // never compared.
                    if (validMoodsAndTenses.Contains(moodAndTense))
                    {
                        // Walks each persona entry of the current table. For the two imperative
                        // moods the table expects the literal text "-" for FirstSingular and
                        // FirstPlural, so the conjugator must return exactly that dash for those
                        // personas to pass. For infinitive, gerund and participle every persona
                        // expects the same single form, for example "comiendo" six times.
                        foreach (var personConjugation in moodAndTenseConjugations.Value)
                        {
                            // Persona is the enum key of the innermost dictionary; it is passed to
                            // ConjugateVerb and also printed by name in any failure line, for
                            // example FirstPlural.
                            var persona = personConjugation.Key;
                            // The expected value may be a single word such as "hablo", a two-word
                            // compound such as "habré hablado" with one space between auxiliary
                            // and participle, a negated imperative such as "no hables", or the
                            // dash placeholder. Spacing and accents all take part in the
                            // comparison.
                            var expectedConjugation = personConjugation.Value;
                            // Every case is generated with GrammarGender.MaleGender, so the
                            // expected participles are the masculine singular forms, for example
                            // "he comido" rather than any feminine variant. Forms that would vary
                            // with gender are therefore only checked for the masculine choice. Any
                            // exception thrown here leaves the loops at once and reaches the
                            // caller without a summary.
                            var actualConjugation = verbConjugator.ConjugateVerb(verbName, moodAndTense, persona, GrammarGender.MaleGender);
                            
                            // Counted before the comparison so that the total includes both
                            // passing and failing cases. For example, with 1260 cases and 3
                            // mismatches, the final message reads 3/1260.
                            totalTests++;

                            // C# string inequality is ordinal, so the check is exact and
                            // case-sensitive: "Hablo" does not match "hablo", a missing accent
                            // such as "hablo" for "habló" counts as a failure, and an accented
                            // letter stored as a base letter plus a combining mark does not equal
                            // the same letter stored precomposed. A null result from ConjugateVerb
                            // also counts as a mismatch, since it differs from every non-null
                            // expected string.
                            if (actualConjugation != expectedConjugation)
                            {
                                // Incremented once per wrong persona form, not once per verb or
                                // table, so one broken ending such as the ThirdPlural of a tense
                                // for all ten verbs adds ten failures.
                                failures++;
                                // Each failure line names the verb, the mood and tense, and the
                                // persona in brackets, then both strings in single quotes so that
                                // leading or trailing spaces stay visible. For example, a wrong
                                // preterite form would produce: FAIL: hablar [indicativo,
                                // pretérito, ThirdSingular] - Expected: 'habló', Got: 'hablo'. A
                                // null result shows as empty quotes because interpolation writes
                                // null as an empty string.
                                failedTests.AppendLine($"FAIL: {verbName} [{moodAndTense.Mood}, {moodAndTense.Tense}, {persona}] - Expected: '{expectedConjugation}', Got: '{actualConjugation}'");
                            }
                        }
                    }
                }
            }
            
            // Disposal happens before the failure check, so the instance is released both when
            // every comparison matched and when the method is about to throw for mismatches. The
            // instance must not be used after this point, which holds because the remaining code
            // only reads the counters and the text buffer.
            verbConjugator.Dispose();

            // Only a nonzero failure count makes the run fail; when every compared form matched,
            // or when no pair was compared at all, the method returns normally.
            if (failures > 0)
            {
                // A single exception carries everything: the count of failing and total
                // comparisons, then a newline, then all collected failure lines in the order they
                // were found, which follows the verb and table order of the dictionary. For
                // example, two mismatches out of 1260 give a message beginning "Test failed!
                // 2/1260 tests failed." followed by the two FAIL lines.
                throw new Exception($"Test failed! {failures}/{totalTests} tests failed.\n{failedTests}");
            }
        }

    }
}
