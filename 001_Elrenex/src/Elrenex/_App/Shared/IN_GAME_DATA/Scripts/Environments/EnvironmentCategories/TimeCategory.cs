using System.Threading.Tasks;
using Elrenex.Core.Ioc;
using Elrenex.Core.Settings;
using Elrenex.Core.Settings.Time;
using Elrenex.Shared.Datas;
using UnityEngine;
using VContainer;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments.EnvironmentCategories {
  /// <summary>
  ///   Lớp quản lí việc thay đổi thời gian ( đang bị ẩn )
  /// </summary>
  [Injectable(Scope.CLIENT_ROOT)]
  public class TimeCategory : EnvironmentCategory {
    /// <summary>
    /// Advances the day clock in fixed steps instead of every frame.
    /// </summary>
    private TimeSettingsData _timeSettings;
    [SerializeField] [Inject] private GlobalSettingsManager _globalSettings;
    private bool _isTimeUpdateEnabled;

    [SerializeField] private float _updateInterval = 60f; // Độ chính xác thời gian (giây)

    /// <summary>
    /// Number of steps per day. When it is positive it overrides _updateInterval as DayLength /
    /// UpdateCount.
    /// </summary>
    [SerializeField] private float UpdateCount = 10f; // Độ chính xác thời gian (lần)

    [SerializeField] private float _timeAccumulator;

    public override async Task Setup(TypeEnvironment type, object data = null) {
      await base.Setup(type, data);
      await SetupWithGenericData<TimeSettingsData>(data as TimeSettingsData, SetupTimeSettingsAsync);
    }

    private async Task SetupTimeSettingsAsync(TimeSettingsData timeSettingsData) {
      _timeSettings = timeSettingsData;

      // Chuyển đổi TimeSettingsData sang TimeSettings để quản lí chung
      await SetupWithScriptableObject<TimeSettingsData, TimeSettings>(timeSettingsData,
        () => ScriptableObject.CreateInstance<TimeSettings>(),
        scriptable => { _globalSettings.UpdateTimeSettings(scriptable); });

      // Cập nhật hệ thống thời gian
      if (UpdateCount > 0) {
        var tms = _globalSettings.GetTimeSettings();
        // Example: DayLength 1200 with 10 updates gives a 120 s step.
        _updateInterval = tms.DayLength / UpdateCount;
      }
    }

    protected override void CopyDataToScriptable<TData, TScriptable>(TData data, TScriptable scriptable) {
      // Cấu hình riêng cho TimeSettingsData -> TimeSettings
      if (data is TimeSettingsData timeData && scriptable is TimeSettings timeScriptable) {
        timeScriptable.IsDynamic = timeData.IsDynamic;
        timeScriptable.DayLength = timeData.DayLength;
        timeScriptable.CurrentTime = timeData.CurrentTime;
      }
      else {
        base.CopyDataToScriptable(data, scriptable);
      }
    }


    protected override async Task EnableCategoryAsync() {
      await base.EnableCategoryAsync();
    }

    protected override async Task DisableCategoryAsync() {
      _isTimeUpdateEnabled = false;
      _timeSettings = null;
      await base.DisableCategoryAsync();
    }

    /// <summary>
    /// Runs even while the category is disabled, because only IsDynamic on the shared settings
    /// gates it.
    /// </summary>
    private void Update() {
      var timeSettings = _globalSettings.GetTimeSettings();
      if (!timeSettings.IsDynamic) return;

      // Cập nhật bộ đếm thời gian
      _timeAccumulator += Time.deltaTime;

      // Chỉ cập nhật khi đủ thời gian interval
      if (_timeAccumulator >= _updateInterval) {
        // Reset accumulator 
        _timeAccumulator -= _updateInterval;

        // Cộng thêm interval vào thời gian hiện tại
        timeSettings.CurrentTime += _updateInterval;

        // Xử lý vượt quá DayLength
        if (timeSettings.CurrentTime >= timeSettings.DayLength)
          timeSettings.CurrentTime -= timeSettings.DayLength;
      }
    }
  }
}
