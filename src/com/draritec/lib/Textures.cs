/*
 * Renders cameras into one offscreen target and saves it as a PNG, restoring each camera's target
 * and the active render texture afterwards. Also loads image files from streaming assets or
 * persistent storage synchronously, handing the texture or null to a callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace com.draritec.lib {

	public static class Textures {

		public static void RenderCamerasToPNG(string path, List<Camera> cameras, int width, int height, int depth, int antiAliasing) {
			var renderTexture = new RenderTexture(width, height, depth);
			renderTexture.antiAliasing = antiAliasing;

			// Cameras render in list order into the same target, so later ones draw over earlier
			// ones as their clear flags allow.
			foreach (var camera in cameras) {
				var oldTarget = camera.targetTexture;
				camera.targetTexture = renderTexture;
				camera.Render();
				camera.targetTexture = oldTarget;
			}

			var oldActive = RenderTexture.active;
			// ReadPixels copies from the active render texture, so the target is swapped in for
			// the read.
			RenderTexture.active = renderTexture;
			var texture = new Texture2D(width, height);
			texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			texture.Apply();
			RenderTexture.active = oldActive;

			try {
				File.WriteAllBytes(path, texture.EncodeToPNG());
			} catch (Exception e) {
				// A write failure is only logged; both textures are still destroyed below.
				DevPanel.Log("Textures: Cannot write " + path + ": " + e.Message);
			}

			UnityEngine.Object.Destroy(texture);
			UnityEngine.Object.Destroy(renderTexture);
		}

		public static void LoadFromStreamingAssets(string path, Action<Texture> callback) {
			LoadFile(Path.Combine(Application.streamingAssetsPath, path), callback);
		}

		public static void LoadFromPersistentStorage(string path, Action<Texture> callback) {
			LoadFile(Path.Combine(Application.persistentDataPath, path), callback);
		}

		static void LoadFile(string file, Action<Texture> callback) {
			// A missing file reports null with no log.
			if (!File.Exists(file)) {
				callback(null);
				return;
			}

			// The 2×2 size is a placeholder; LoadImage resizes the texture to the image.
			var texture = new Texture2D(2, 2);
			if (!texture.LoadImage(File.ReadAllBytes(file))) {
				DevPanel.Log("Textures: Cannot read image " + file);
				UnityEngine.Object.Destroy(texture);
				texture = null;
			}
			callback(texture);
		}

	}

}
