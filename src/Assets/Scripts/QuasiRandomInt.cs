using UnityEngine;

// Draws indices by weight while avoiding streaks: a drawn index becomes less
// likely by the factor for the next draws. Every draw also gives each index
// back a little weight in proportion to its initial probability, so that over
// many draws each index still comes up as often as its initial weight says.
public class QuasiRandomInt {
  private static float _MinFactor = 0.001f;

  private float[] _initial;
  private float[] _weights;
  private float _factor;


  // Interface.
  public QuasiRandomInt(int count, float factor) {
    _initial = new float[count];
    _weights = new float[count];
    _factor = Mathf.Clamp(factor, _MinFactor, 1.0f);
    SetUniform();
  }

  public void SetUniform() {
    for (int i = 0; i < _initial.Length; ++i) {
      _initial[i] = 1.0f;
    }
    Reset();
  }

  public void SetInitial(int index, float probability) {
    _initial[index] = Mathf.Max(probability, 0.0f);
    _weights[index] = _initial[index];
  }

  public void Reset() {
    for (int i = 0; i < _initial.Length; ++i) {
      _weights[i] = _initial[i];
    }
    Normalize(_weights);
  }

  public int Generate() {
    if (_weights.Length == 0) {
      return 0;
    }

    // Draw by weight.
    float total = Sum(_weights);
    if (total <= 0.0f) {
      return Random.Range(0, _weights.Length);
    }

    int index = -1;
    float value = Random.value * total;
    for (int i = 0; i < _weights.Length; ++i) {
      if (_weights[i] <= 0.0f) {
        continue;
      }
      index = i;
      if (value < _weights[i]) {
        break;
      }
      value -= _weights[i];
    }

    // Make the drawn index less likely, give every index back its share.
    _weights[index] *= _factor;
    float initial_total = Sum(_initial);
    if (initial_total > 0.0f) {
      for (int i = 0; i < _weights.Length; ++i) {
        _weights[i] *= Mathf.Pow(_factor, -_initial[i] / initial_total);
      }
    }
    Normalize(_weights);

    return index;
  }


  // Helpers.
  private static float Sum(float[] values) {
    float sum = 0.0f;
    for (int i = 0; i < values.Length; ++i) {
      sum += values[i];
    }
    return sum;
  }

  private static void Normalize(float[] values) {
    float sum = Sum(values);
    if (sum <= 0.0f) {
      return;
    }
    for (int i = 0; i < values.Length; ++i) {
      values[i] /= sum;
    }
  }
}
