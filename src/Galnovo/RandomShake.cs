/*
 * A shake component that writes a new random offset on each update for each axis that has
 * parameters. Indexes 0 to 2 drive translation on X, Y and Z, and indexes 3 to 5 drive Euler
 * rotation on X, Y and Z. Values are drawn fresh each call rather than added to the previous ones.
 */
using System;
using UnityEngine;

namespace Galnovo
{
    [AddComponentMenu("Scripts/Movement/Random Shake")]
    public class RandomShake : ShakeComponent<ShakeParameters>
    {
        protected override void UpdateShake(ref Vector3 a_translation, ref Vector3 a_eulerRotation)
        {
            // Axes with no parameters are skipped, so the matching component of the ref vectors
            // keeps whatever value the caller passed in.
            for (int i = 0; i < 6; ++i)
            {
                ShakeParameters parameters = GetParameters(i);
                if (parameters != null)
                {
                    float currentIntensity = GetCurrentIntensity(i);
                    // Min and max order the range even when the intensity is negative. For
                    // example, an intensity of -0.5 gives min -0.5 and max 0.5, and 0 gives a
                    // range of exactly 0.
                    float min = Mathf.Min(-currentIntensity, currentIntensity);
                    float max = Mathf.Max(-currentIntensity, currentIntensity);

                    switch (i)
                    {
                        case 0: //TranslateX
                            {
                                a_translation.x = UnityEngine.Random.Range(min, max);
                            }
                            break;

                        case 1: //TranslateY
                            {
                                a_translation.y = UnityEngine.Random.Range(min, max);
                            }
                            break;

                        case 2: //TranslateZ
                            {
                                a_translation.z = UnityEngine.Random.Range(min, max);
                            }
                            break;

                        case 3: //RotateX
                            {
                                a_eulerRotation.x = UnityEngine.Random.Range(min, max);
                            }
                            break;

                        case 4: //RotateY
                            {
                                a_eulerRotation.y = UnityEngine.Random.Range(min, max);
                            }
                            break;

                        case 5: //RotateZ
                            {
                                a_eulerRotation.z = UnityEngine.Random.Range(min, max);
                            }
                            break;
                    }
                }
            }
        }
    }
}
