/*
 * Stores a set of optional light, sky, cloud, water and UI fog settings on a component and applies
 * them to a light, the global render settings, given materials and an image. Each setting is an
 * AToggleData that pairs a value with an enabled flag. Every Set* method writes a setting only
 * when its flag is on, so a disabled entry leaves the target's current value alone. Before
 * serialization the component copies its settings into the ALightingProfileData field, and after
 * deserialization it copies them back into the existing wrappers, so saved state passes through
 * that field.
 */
using System;
using System.Collections.Concurrent;
 
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
    /// <summary>
    /// Pairs a value with an on/off flag. The flag decides whether callers apply the value, not
    /// whether the value is stored.
    /// </summary>
    public class AToggleData<T> 
    {
        public bool IsEnabled;
        public T Value;

        public AToggleData(T val, bool isEnabled) 
        {
            Set(val, isEnabled);
        }

        public void Set(T val, bool isEnabled)
        {
            SetValue(val);
            SetEnabled(isEnabled);
        }

        public void SetValue(T val)
        {
            Value = val;
        }

        public void SetEnabled(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// Always writes the stored value to the out parameter, even when disabled, and returns the
        /// flag; a disabled (Color.blue, false) still outputs blue but returns false, so callers
        /// must test the result first.
        /// </summary>
        public bool DoesUseValue(out T value)
        {
            value = Value;
            return IsEnabled;
        }
    }

    /// <summary>
    /// Serializable mirror of the profile's settings, filled by OnBeforeSerialize and read by
    /// OnAfterDeserialize; its field names match the component's one to one.
    /// </summary>
    [Serializable]
    public class ALightingProfileData
    {
        public AVector3ToggleData LightRotation;
        public AColorToggleData   LightColor;
        public AFloatToggleData   LightIntensity;

        public AHDRColorToggleData AmbientColor;

        public AFloatToggleData    SkyboxIntensity;
        public AMaterialToggleData SkyboxMaterial;
        
        public AColorToggleData CloudColor;
        public AColorToggleData CloudRevealedSkirtColor;
        public AColorToggleData CloudHiddenSkirtColor;
        public AFloatToggleData CloudIntensity;
        
        public AColorToggleData BattlefieldCloudColor;

        public AColorToggleData ShallowWaterColor;
        public AColorToggleData DeepWaterColor;
        public AColorToggleData WaterSkyColor;
        public AColorToggleData WaterEdgeColor;
        public AColorToggleData WaterSpecularColor;
        public AColorToggleData WaterCausticColor;
        
        public AColorToggleData UIFogColor;
    }
    
    [Serializable]
    public class ALightingProfile : MonoBehaviour, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Rebuilt on every serialization; if it is null after load, the initializer defaults below
        /// stay in place.
        /// </summary>
        public ALightingProfileData             SerialzedData;
        /// <summary>
        /// Only LightColor, LightIntensity, SkyboxIntensity, CloudColor and CloudIntensity start
        /// enabled, so a fresh profile changes just those five targets; the water and fog colours
        /// default to blue but are off.
        /// </summary>
        public AToggleData<Vector3>  LightRotation         = new AToggleData<Vector3>(Vector3.zero,  false);
        public AToggleData<Color>    LightColor            = new AToggleData<Color>(Color.white,     true);
        public AToggleData<float>    LightIntensity        = new AToggleData<float>(1.0f,            true);
        public AToggleData<Color>    AmbientColor          = new AToggleData<Color>(Color.white,     false);
        public AToggleData<float>    SkyboxIntensity       = new AToggleData<float>(1.0f,            true);
        public AToggleData<Material> SkyboxMaterial        = new AToggleData<Material>(null,         false);
        public AToggleData<Color>    CloudColor            = new AToggleData<Color>(Color.white,     true);
        public AToggleData<Color>    CloudRevealedSkirtColor = new AToggleData<Color>(Color.white,     false);
        public AToggleData<Color>    CloudHiddenSkirtColor = new AToggleData<Color>(Color.white, false);
        public AToggleData<float>    CloudIntensity        = new AToggleData<float>(1.0f,            true);
        public AToggleData<Color>    BattlefieldCloudColor = new AToggleData<Color>(Color.white,     false); 
        public AToggleData<Color>    ShallowWaterColor     = new AToggleData<Color>(Color.blue,      false);
        public AToggleData<Color>    DeepWaterColor        = new AToggleData<Color>(Color.blue,      false);
        public AToggleData<Color>    WaterSkyColor         = new AToggleData<Color>(Color.blue,      false);
        public AToggleData<Color>    WaterEdgeColor        = new AToggleData<Color>(Color.blue,      false);
        public AToggleData<Color>    WaterSpecularColor    = new AToggleData<Color>(Color.blue,      false);
        public AToggleData<Color>    WaterCausticColor     = new AToggleData<Color>(Color.blue,      false);
        public AToggleData<Color>    UIFogColor            = new AToggleData<Color>(Color.blue,      false);
        
        /// <summary>
        /// Each of the three light settings is applied independently, so a profile can override the
        /// colour while keeping the light's current rotation and intensity.
        /// </summary>
        public void SetLightingData(Light light)
        {
            if (LightRotation.DoesUseValue(out Vector3 lightRotation))
            {
                // The stored vector is Euler angles in degrees and replaces the whole rotation;
                // for example, (50, -30, 0) gives 50 degrees about x and -30 about y.
                light.transform.rotation = Quaternion.Euler(lightRotation);
            }

            if (LightColor.DoesUseValue(out Color lightColor))
            {
                light.color = lightColor;
            }
            
            if (LightIntensity.DoesUseValue(out float lightIntensity))
            {
                light.intensity = lightIntensity;
            }
        }

        /// <summary>
        /// Writes to the global RenderSettings, so it affects the whole scene, not just this
        /// object. The value named SkyboxIntensity goes to ambientIntensity, and AmbientColor goes
        /// to ambientSkyColor.
        /// </summary>
        public void SetSkyboxData()
        {
            // Set by any branch that actually changes a render setting, so the environment refresh
            // below runs at most once per call.
            bool isDirty = false;
            if (SkyboxIntensity.DoesUseValue(out float skyboxIntensity))
            {
                RenderSettings.ambientIntensity = skyboxIntensity;
                isDirty = true;
            }

            if (SkyboxMaterial.DoesUseValue(out Material material))
            {
                // An enabled but null material is skipped and does not mark the settings dirty, so
                // the current skybox stays.
                if (material != null)
                {
                    RenderSettings.skybox = material;
                    isDirty = true;
                }
            }
            
            if (AmbientColor.DoesUseValue(out Color color))
            {
                RenderSettings.ambientSkyColor = color;
                isDirty = true;
            }

            if (isDirty)
            {
                // Asks Unity to refresh environment lighting from the changed settings; it is
                // skipped when no branch above changed anything.
                DynamicGI.UpdateEnvironment();
            }
        }

        /// <summary>
        /// Writes the colour onto the material passed in, so every renderer drawing with that same
        /// material instance sees the change.
        /// </summary>
        public void SetBattlefieldCloudData(Material battlefieldCloudMaterial)
        {
            if (BattlefieldCloudColor.DoesUseValue(out Color color))
            {
                battlefieldCloudMaterial.SetColor("_Color", color);
            }
        }

        /// <summary>
        /// Each of the four cloud settings maps to its own shader property and is applied
        /// independently. The property names must match the cloud shader's declarations, or
        /// SetColor and SetFloat have no visible effect.
        /// </summary>
        public void SetCloudData(Material cloudMaterial)
        {
            if (CloudColor.DoesUseValue(out Color cloudColor))
            {
                cloudMaterial.SetColor("_CloudTint", cloudColor);
            }
                
            if (CloudRevealedSkirtColor.DoesUseValue(out Color revealedColor))
            {
                cloudMaterial.SetColor("_RevealedColor", revealedColor);
            }
                
            if (CloudHiddenSkirtColor.DoesUseValue(out Color hiddenColor))
            {
                cloudMaterial.SetColor("_HiddenColor", hiddenColor);
            }

            if (CloudIntensity.DoesUseValue(out float intensity))
            {
                cloudMaterial.SetFloat("_LightIntensity", intensity);
            }
        }

        public void SetWaterData(Material waterMaterial)
        {
            // The shallow colour is written to two properties, _WaterColor and _ShallowWaterColor,
            // so both stay equal whichever one the water shader reads.
            if (ShallowWaterColor.DoesUseValue(out Color color))
            {
                waterMaterial.SetColor("_WaterColor", color);
                waterMaterial.SetColor("_ShallowWaterColor", color);
            }

            if (DeepWaterColor.DoesUseValue(out Color deepColor))
            {
                waterMaterial.SetColor("_DeepWaterColor", deepColor);
            }

            if (WaterSkyColor.DoesUseValue(out Color skyColor))
            {
                waterMaterial.SetColor("_SkyColor", skyColor);
            }

            if (WaterEdgeColor.DoesUseValue(out Color edgeColor))
            {
                waterMaterial.SetColor("_EdgeWaterColor", edgeColor);
            }
            
            if (WaterSpecularColor.DoesUseValue(out Color specularColor))
            {
                waterMaterial.SetColor("_Specular", specularColor);
            }
            
            if (WaterCausticColor.DoesUseValue(out Color causticColor))
            {
                waterMaterial.SetColor("_CausticColor", causticColor);
            }
        }

        /// <summary>
        /// A null image is skipped, and then the fog colour is not applied at all.
        /// </summary>
        public void SetUIData(Image fogImage)
        {
            if (fogImage != null)
            {
                if (UIFogColor.DoesUseValue(out Color color))
                {
                    fogImage.color = color;
                }
            }
        }

        #region ISerializationCallbackReceiver
        
        /// <summary>
        /// Unity calls this before writing the object. Each time, a new ALightingProfileData is
        /// built and filled from the live wrappers.
        /// </summary>
        public void OnBeforeSerialize()
        {
            SerialzedData = new ALightingProfileData();
            SerialzedData.LightRotation               = LightRotation;
            SerialzedData.LightColor                  = LightColor;
            SerialzedData.LightIntensity              = LightIntensity;
            SerialzedData.AmbientColor                = AmbientColor;
            SerialzedData.SkyboxIntensity             = SkyboxIntensity;
            SerialzedData.SkyboxMaterial              = SkyboxMaterial;
            SerialzedData.CloudColor                  = CloudColor;
            SerialzedData.CloudIntensity              = CloudIntensity;
            SerialzedData.CloudRevealedSkirtColor     = CloudRevealedSkirtColor;
            SerialzedData.CloudHiddenSkirtColor       = CloudHiddenSkirtColor;
            SerialzedData.BattlefieldCloudColor       = BattlefieldCloudColor;
            SerialzedData.ShallowWaterColor           = ShallowWaterColor;            
            SerialzedData.DeepWaterColor              = DeepWaterColor;
            SerialzedData.WaterSkyColor               = WaterSkyColor;
            SerialzedData.WaterEdgeColor              = WaterEdgeColor;
            SerialzedData.WaterSpecularColor          = WaterSpecularColor;
            SerialzedData.WaterCausticColor           = WaterCausticColor;
            SerialzedData.UIFogColor                  = UIFogColor;
        }

        /// <summary>
        /// Unity calls this after loading the object. It copies each saved value and flag back into
        /// the existing wrapper objects with Set instead of replacing them.
        /// </summary>
        public void OnAfterDeserialize()
        {
            // With no saved data, such as on a newly added component, the initializer defaults are
            // left untouched.
            if (SerialzedData == null)
            {
                return;
            }
            
            // Each line must name the same setting on both sides. A new setting needs a line here,
            // a field in ALightingProfileData and a line in OnBeforeSerialize, or it will not be
            // restored from SerialzedData.
            LightRotation.Set(SerialzedData.LightRotation.Value,              SerialzedData.LightRotation.IsEnabled);
            LightColor.Set(SerialzedData.LightColor.Value,                    SerialzedData.LightColor.IsEnabled);
            LightIntensity.Set(SerialzedData.LightIntensity.Value,            SerialzedData.LightIntensity.IsEnabled);
            AmbientColor.Set(SerialzedData.AmbientColor.Value,                SerialzedData.AmbientColor.IsEnabled);
            SkyboxIntensity.Set(SerialzedData.SkyboxIntensity.Value,          SerialzedData.SkyboxIntensity.IsEnabled);
            SkyboxMaterial.Set(SerialzedData.SkyboxMaterial.Value,            SerialzedData.SkyboxMaterial.IsEnabled);
            CloudColor.Set(SerialzedData.CloudColor.Value,                    SerialzedData.CloudColor.IsEnabled);
            CloudRevealedSkirtColor.Set(SerialzedData.CloudRevealedSkirtColor.Value,  SerialzedData.CloudRevealedSkirtColor.IsEnabled);
            CloudHiddenSkirtColor.Set(SerialzedData.CloudHiddenSkirtColor.Value,  SerialzedData.CloudHiddenSkirtColor.IsEnabled);
            CloudIntensity.Set(SerialzedData.CloudIntensity.Value,            SerialzedData.CloudIntensity.IsEnabled);
            BattlefieldCloudColor.Set(SerialzedData.BattlefieldCloudColor.Value,  SerialzedData.BattlefieldCloudColor.IsEnabled);
            ShallowWaterColor.Set(SerialzedData.ShallowWaterColor.Value,      SerialzedData.ShallowWaterColor.IsEnabled);
            DeepWaterColor.Set(SerialzedData.DeepWaterColor.Value,            SerialzedData.DeepWaterColor.IsEnabled);
            WaterSkyColor.Set(SerialzedData.WaterSkyColor.Value,              SerialzedData.WaterSkyColor.IsEnabled);
            WaterEdgeColor.Set(SerialzedData.WaterEdgeColor.Value,            SerialzedData.WaterEdgeColor.IsEnabled);
            WaterSpecularColor.Set(SerialzedData.WaterSpecularColor.Value,    SerialzedData.WaterSpecularColor.IsEnabled);
            WaterCausticColor.Set(SerialzedData.WaterCausticColor.Value,      SerialzedData.WaterCausticColor.IsEnabled);
            UIFogColor.Set(SerialzedData.UIFogColor.Value,                    SerialzedData.UIFogColor.IsEnabled);
        }
        #endregion // ISerializationCallbackReceiver
    }
}
