using UnityEngine;

/// <summary>
/// 에셋 파일 없이 코드로 만드는 짧은 종소리·혼 소리.
///
/// - 음질: 배음은 기음보다 약하고 빨리 사라지게 둔다 — 종의 울림.
/// - 5음 음계에서 랜덤으로 고른다 (서로 잘 어울려 아무 순서로 쳐도 된다).
/// </summary>
public static class Chime
{
    // 5음 음계 높이(Hz) — C5 D5 E5 G5 A5 C6
    public static readonly float[] Pentatonic = { 523.25f, 587.33f, 659.25f, 783.99f, 880f, 1046.5f };

    /// <summary>
    /// One-channel, 44.1 kHz samples; duration in seconds times Rate gives the sample count.
    /// </summary>
    const int Rate = 44100;
    static readonly System.Collections.Generic.Dictionary<string, AudioClip> cache
        = new System.Collections.Generic.Dictionary<string, AudioClip>();

    // freq = 기준음(Hz): 종의 음계 높이 (440 = A4). 기음 + 연한 배음 2개 + 짧은 어택
    public static AudioClip Note(float freq, float seconds = 1.5f)
    {
        // 캐시 키는 1 Hz·0.1초 단위로 묶는다 — 랜덤으로 칠 때마다 새 클립을 만들지 않게
        string key = "n" + Mathf.RoundToInt(freq) + "_" + Mathf.RoundToInt(seconds * 10);
        // The '&& cached' part rebuilds a clip whose AudioClip was destroyed but whose entry is
        // still in the dictionary.
        if (cache.TryGetValue(key, out AudioClip cached) && cached) return cached;

        // Example: 1.5 s gives 66150 samples.
        int n = Mathf.CeilToInt(Rate * seconds);
        float[] s = new float[n];
        float w = 2f * Mathf.PI * freq;
        for (int i = 0; i < n; i++)
        {
            float t = i / (float)Rate;
            // 어택: 6ms 안에 열림 (너무 빠르면 잘려 끊겨 들린다)
            float atk = Mathf.Min(1f, t / 0.006f);
            // 감쇠: 배음은 기음보다 빨리 사라진다 — 종의 음색
            float env = Mathf.Exp(-t * 5f / seconds);
            // 세 번째 배음만 정수배에서 약간 어긋나게 — 종의 금속성
            float body = Mathf.Sin(w * t) * 0.62f
                       + Mathf.Sin(w * 2f * t) * 0.22f * Mathf.Exp(-t * 6f)
                       + Mathf.Sin(w * 3.01f * t) * 0.08f * Mathf.Exp(-t * 9f);
            s[i] = body * atk * env * 0.5f;
        }
        return Make(key, s);
    }

    // "이 공간으로 들어간다" 소리 — 다섯 음이 부드럽게 퍼진다.
    public static AudioClip Swell(float seconds = 3f)
    {
        string key = "s" + Mathf.RoundToInt(seconds * 10);
        if (cache.TryGetValue(key, out AudioClip cached) && cached) return cached;

        float[] notes = { 261.63f, 329.63f, 392.0f, 523.25f, 659.25f };   // C4 E4 G4 C5 E5
        int n = Mathf.CeilToInt(Rate * seconds);
        float[] s = new float[n];
        for (int i = 0; i < n; i++)
        {
            float t = i / (float)Rate;
            float x = t / seconds;
            // Squared rise over the first 80% and squared fall over the last 20%, so the clip
            // begins and ends at zero without a click.
            float atk = x < 0.8f ? Mathf.Pow(x / 0.8f, 2f) : Mathf.Pow(1f - (x - 0.8f) / 0.2f, 2f);
            // 다섯 음을 위상만 조금씩 다르게 겹친다 (가장 낮은 음만 조금 크게)
            float v = 0f;
            for (int j = 0; j < notes.Length; j++)
                v += Mathf.Sin(2f * Mathf.PI * notes[j] * t + j) * (j == 0 ? 0.3f : 0.18f);
            v *= 0.85f + 0.15f * Mathf.Sin(2f * Mathf.PI * 4f * t);   // 4Hz의 연한 떨림
            // The peak sum is 0.3 + 4×0.18 = 1.02, so 0.35 keeps the output well under 1.
            s[i] = v * atk * 0.35f;
        }
        return Make(key, s);
    }

    // 할머니 혼이 부르는 저음 — 낮은 기음 + 옥타브 + 빨리 사라지는 높은 음 (종과 구분되는 톤)
    public static AudioClip Hum(float seconds = 2.5f)
    {
        string key = "h" + Mathf.RoundToInt(seconds * 10);
        if (cache.TryGetValue(key, out AudioClip cached) && cached) return cached;

        int n = Mathf.CeilToInt(Rate * seconds);
        float[] s = new float[n];
        for (int i = 0; i < n; i++)
        {
            float t = i / (float)Rate;
            float atk = Mathf.Min(1f, t / 0.05f);
            float env = Mathf.Exp(-t * 2.2f / seconds);
            float v = Mathf.Sin(2 * Mathf.PI * 98f * t) * 0.5f
                    + Mathf.Sin(2 * Mathf.PI * 196f * t) * 0.3f
                    + Mathf.Sin(2 * Mathf.PI * 587.33f * t) * 0.12f * Mathf.Exp(-t * 3f);
            s[i] = v * atk * env * 0.45f;
        }
        return Make(key, s);
    }

    public static void Play(AudioClip clip, Vector3 position, float volume = 0.8f)
    {
        if (clip) AudioSource.PlayClipAtPoint(clip, position, volume);
    }

    static AudioClip Make(string key, float[] data)
    {
        // The clip is not streamed, so SetData can write every sample at once.
        var clip = AudioClip.Create("Chime_" + key, data.Length, 1, Rate, false);
        clip.SetData(data, 0);
        // An existing key is overwritten, which replaces the destroyed clip the cache check found.
        cache[key] = clip;
        return clip;
    }
}
