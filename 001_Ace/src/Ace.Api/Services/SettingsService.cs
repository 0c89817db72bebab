/*
 * Keeps two user preferences, whether to show OCV and the pin code, in the injected platform
 * settings store. Each getter falls back to a default when the key is unset (true for DisplayOCV),
 * and setters write straight through without caching.
 */
using System.Collections.Generic;
using Plugin.Settings.Abstractions;

namespace Ace.Api.Services
{
  class SettingsService : ISettingsService
  {
    private const string PinCodeKey = "pincode_key";
    private const string DisplayOCVKey = "display_ocv";

    private const bool DisplayOCVDefault = true;




    public SettingsService(ISettings settings)
    {
      Settings = settings;
    }

    private ISettings Settings { get; }

    public bool DisplayOCV
    {
      get => Settings.GetValueOrDefault(DisplayOCVKey, DisplayOCVDefault);
      set => Settings.AddOrUpdateValue(DisplayOCVKey, value);
    }

    public string PinCode
    {
      get => Settings.GetValueOrDefault(PinCodeKey, "");
      set => Settings.AddOrUpdateValue(PinCodeKey, value);
    }
  }
}
