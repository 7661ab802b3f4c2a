/// <summary>
/// Saves and restores three Unity component types, LineRenderer, RectTransform and UI.Text, through
/// ES2Writer and ES2Reader. Each class's Write casts the object and writes chosen properties one
/// after another. Read(reader) gets an instance from ES2Type.GetOrCreate and hands it to
/// Read(reader, c), which reads the values back in the same order with matching types. Because
/// values are matched by position, Write and the two-argument Read of a class must always change
/// together. Each constructor passes the handled Unity type to the ES2Type base.
/// </summary>
public class ES2UserType_UnityEngineLineRenderer : ES2Type
{
	public override void Write(System.Object obj, ES2Writer writer)
	{
		var instance = (UnityEngine.LineRenderer)obj;
		// Values are written in a fixed sequence with no names, and the two-argument Read consumes
		// them in that same sequence, so adding, removing or reordering a line here needs the
		// matching change in Read.
		writer.Write(instance.startWidth);
		writer.Write(instance.endWidth);
		writer.Write(instance.widthMultiplier);
		writer.Write(instance.startColor);
		writer.Write(instance.endColor);
		writer.Write(instance.colorGradient);
		writer.Write(instance.positionCount);
		writer.Write(instance.useWorldSpace);
		writer.Write(instance.loop);
		writer.Write(instance.numCornerVertices);
		writer.Write(instance.numCapVertices);
		writer.Write(instance.textureMode);
		writer.Write(instance.alignment);
		writer.Write(instance.enabled);
		writer.Write(instance.shadowCastingMode);
		writer.Write(instance.receiveShadows);
		writer.Write(instance.material);
		writer.Write(instance.sharedMaterial);
		writer.Write(instance.materials);
		writer.Write(instance.sharedMaterials);
		writer.Write(instance.lightmapIndex);
		writer.Write(instance.realtimeLightmapIndex);
		writer.Write(instance.lightmapScaleOffset);
		writer.Write(instance.motionVectorGenerationMode);
		writer.Write(instance.realtimeLightmapScaleOffset);
		writer.Write(instance.lightProbeUsage);
		writer.Write(instance.lightProbeProxyVolumeOverride);
		writer.Write(instance.probeAnchor);
		writer.Write(instance.reflectionProbeUsage);
		writer.Write(instance.sortingLayerName);
		writer.Write(instance.sortingLayerID);
		writer.Write(instance.sortingOrder);
		// These four properties were already written earlier in this method; they are written
		// again here, and Read reads them again at the same position, so the second read reassigns
		// the same values.
		writer.Write(instance.lightmapScaleOffset);
		writer.Write(instance.probeAnchor);
		writer.Write(instance.shadowCastingMode);
		writer.Write(instance.lightProbeUsage);

                      // The point list is written last as an array sized by positionCount; for
                      // example, a count of 3 gives three Vector3 values filled in by
                      // GetPositions.
                      UnityEngine.Vector3[] positions = new UnityEngine.Vector3[instance.positionCount];
		instance.GetPositions(positions);
		writer.Write(positions);
	}

	public override System.Object Read(ES2Reader reader)
	{
		// Both read paths share one field order because this overload only obtains the instance
		// and delegates all filling to the two-argument Read.
		var instance = ES2Type.GetOrCreate<UnityEngine.LineRenderer>();
		Read(reader, instance);
		return instance;
	}

	public override void Read(ES2Reader reader, System.Object c)
	{
		var instance = (UnityEngine.LineRenderer)c;
		instance.startWidth = reader.Read<System.Single>();
		instance.endWidth = reader.Read<System.Single>();
		instance.widthMultiplier = reader.Read<System.Single>();
		instance.startColor = reader.Read<UnityEngine.Color>();
		instance.endColor = reader.Read<UnityEngine.Color>();
		instance.colorGradient = reader.Read<UnityEngine.Gradient>();
		// positionCount is restored here, before SetPositions at the end of this method receives
		// the array that Write stored last.
		instance.positionCount = reader.Read<System.Int32>();
		instance.useWorldSpace = reader.Read<System.Boolean>();
		instance.loop = reader.Read<System.Boolean>();
		instance.numCornerVertices = reader.Read<System.Int32>();
		instance.numCapVertices = reader.Read<System.Int32>();
		instance.textureMode = reader.Read<UnityEngine.LineTextureMode>();
		instance.alignment = reader.Read<UnityEngine.LineAlignment>();
		instance.enabled = reader.Read<System.Boolean>();
		instance.shadowCastingMode = reader.Read<UnityEngine.Rendering.ShadowCastingMode>();
		instance.receiveShadows = reader.Read<System.Boolean>();
		instance.material = reader.Read<UnityEngine.Material>();
		instance.sharedMaterial = reader.Read<UnityEngine.Material>();
		instance.materials = reader.ReadArray<UnityEngine.Material>();
		instance.sharedMaterials = reader.ReadArray<UnityEngine.Material>();
		instance.lightmapIndex = reader.Read<System.Int32>();
		instance.realtimeLightmapIndex = reader.Read<System.Int32>();
		instance.lightmapScaleOffset = reader.Read<UnityEngine.Vector4>();
		instance.motionVectorGenerationMode = reader.Read<UnityEngine.MotionVectorGenerationMode>();
		instance.realtimeLightmapScaleOffset = reader.Read<UnityEngine.Vector4>();
		instance.lightProbeUsage = reader.Read<UnityEngine.Rendering.LightProbeUsage>();
		instance.lightProbeProxyVolumeOverride = reader.Read<UnityEngine.GameObject>();
		instance.probeAnchor = reader.Read<UnityEngine.Transform>();
		instance.reflectionProbeUsage = reader.Read<UnityEngine.Rendering.ReflectionProbeUsage>();
		instance.sortingLayerName = reader.Read<System.String>();
		instance.sortingLayerID = reader.Read<System.Int32>();
		instance.sortingOrder = reader.Read<System.Int32>();
		instance.lightmapScaleOffset = reader.Read<UnityEngine.Vector4>();
		instance.probeAnchor = reader.Read<UnityEngine.Transform>();
		instance.shadowCastingMode = reader.Read<UnityEngine.Rendering.ShadowCastingMode>();
		instance.lightProbeUsage = reader.Read<UnityEngine.Rendering.LightProbeUsage>();

                      // The positions array is the last item in the stream, matching the
                      // GetPositions call at the end of Write.
                      UnityEngine.Vector3[] positions = reader.ReadArray<UnityEngine.Vector3>();
		instance.SetPositions(positions);
	}
	
	/// <summary>
	/// The base constructor receives the handled type, LineRenderer, which ties this serializer to
	/// that type.
	/// </summary>
	public ES2UserType_UnityEngineLineRenderer() : base(typeof(UnityEngine.LineRenderer)){}
}

public class ES2UserType_UnityEngineRectTransform : ES2Type
{
    /// <summary>
    /// Only hideFlags is stored for a RectTransform, so its position, size and anchors are not part
    /// of the stream.
    /// </summary>
    public override void Write(System.Object obj, ES2Writer writer)
    {
		var instance = (UnityEngine.RectTransform)obj;
		writer.Write(instance.hideFlags);
    }

    public override System.Object Read(ES2Reader reader)
    {
		var instance = ES2Type.GetOrCreate<UnityEngine.RectTransform>();
		Read(reader, instance);
        return instance;
    }

    public override void Read(ES2Reader reader, System.Object c)
    {
		var instance = (UnityEngine.RectTransform)c;
		instance.hideFlags = reader.Read<UnityEngine.HideFlags>();
    }

    public ES2UserType_UnityEngineRectTransform() : base(typeof(UnityEngine.RectTransform)){}
}

public class ES2UserType_UnityEngineUIText : ES2Type
{
	public override void Write(System.Object obj, ES2Writer writer)
	{
		// Only alignment, the two overflow modes, font style and hideFlags are stored, and Read
		// restores them in exactly this order.
		var instance = (UnityEngine.UI.Text)obj;
		writer.Write(instance.alignment);
		writer.Write(instance.horizontalOverflow);
		writer.Write(instance.verticalOverflow);
		writer.Write(instance.fontStyle);
		writer.Write(instance.hideFlags);
	}

	public override System.Object Read(ES2Reader reader)
	{
		var instance = ES2Type.GetOrCreate<UnityEngine.UI.Text>();
		Read(reader, instance);
		return instance;
	}

	public override void Read(ES2Reader reader, System.Object c)
	{
		var instance = (UnityEngine.UI.Text)c;
		instance.alignment = reader.Read<UnityEngine.TextAnchor>();
		instance.horizontalOverflow = reader.Read<UnityEngine.HorizontalWrapMode>();
		instance.verticalOverflow = reader.Read<UnityEngine.VerticalWrapMode>();
		instance.fontStyle = reader.Read<UnityEngine.FontStyle>();
		instance.hideFlags = reader.Read<UnityEngine.HideFlags>();
	}
	
	public ES2UserType_UnityEngineUIText() : base(typeof(UnityEngine.UI.Text)){}
}
