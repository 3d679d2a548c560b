/*
 * Reference-counted loading of one image into a shared texture table. A Load that raises the count
 * from zero takes the first empty slot from 91 to 106 in App.sResourceManager.mTextureInfos,
 * stores the loaded texture there and keeps the slot in mId. Width and Height read through that
 * slot, so they need a successful Load first.
 */
using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

public class ImageResource
{
	// Note3の実機のみ、ゲーム開始時にテクスチャロードを何度も行うとクラッシュするため、
	// 用途が限られ、使用済みのものを流用できるテクスチャ作成方法といたします。
	// 
	// この専用バージョンでは結果としてmTextureは使用されていません。
	public Texture2D mTexture;

	// テクスチャリスト上の格納位置を記憶しておくためのフィールド
	public int mId;

	// 参照回数
	private int mCount;

	// 識別名称
	public string Name { get; set; }

	// ファイル名
	public string Filename { get; set; }

	/// <summary>
	/// オリジナル画像の幅を取得します
	/// </summary>
	public int Width { get { return App.sResourceManager.mTextureInfos[mId].mTexture2D.Width; } }

	/// <summary>
	/// オリジナル画像の高さを取得します
	/// </summary>
	public int Height { get { return App.sResourceManager.mTextureInfos[mId].mTexture2D.Height; } }

	/// <summary>
	/// テクスチャクラスを初期化します
	/// </summary>
	/// <param name="name">名称</param>
	/// <param name="filename">ファイル名</param>
	public ImageResource( String name, String filename )
	{
		Name = name;
		Filename = filename;
		// -1 means no slot is held yet.
		mId = -1;
	}

	/// <summary>
	/// ファイルの読み込みを行います
	/// </summary>
	/// <returns>
	/// 失敗した場合、falseが返されます。<br />
	/// テクスチャリストに空きがない場合、
	/// bitmapがnullの場合。
	/// </returns>
	public bool Load()
	{
		int i;

		// Post-increment tests the old count: with count 2 it returns true and leaves 3 without
		// loading again.
		if ( 0 < mCount++ )
			return true;

		// テクスチャリストに空きがあるか探す
		for ( i = 91; i < 107; i++ )
		{
			if ( App.sResourceManager.mTextureInfos[i].mTexture2D == null )
				break;
		}

		// Reaching 107 means all sixteen slots were occupied.
		if ( 107 == i )
		{
			// The increment is undone so a later Load starts again from zero.
			mCount--;
			return false;
		}

		// UIImage系クラスではなくファイル名を直接指定して、テクスチャオブジェクトを生成します。
		Texture2D texture = ResourceManager.LoadTexture( Filename, false );

		// 読込みが失敗した場合はfalseを返します。
		if ( texture == null )
		{
			mCount--;
			return false;
		}

		// テクスチャリスト上の格納位置を覚えておきます。
		mId = i;

		// 用途が限られ、使用済みのものを流用できるテクスチャ作成方法といたします。
		// この専用バージョンでは結果としてmTextureは使用されていません。
		App.sResourceManager.mTextureInfos[i].mTexture2D = texture;

		// ラップモードを指定します。
		texture.SetWrap( TextureWrapMode.ClampToEdge );

		texture.SetFilter( TextureFilterMode.Linear );

		return true;
	}

	/// <summary>
	/// テクスチャのデータを解放します
	/// </summary>
	public void Dispose()
	{
		// Pre-decrement: count 3 becomes 2 and the texture stays; only reaching zero or below
		// releases the slot.
		if ( 0 < --mCount )
			return;

		Tuna.TTUtils.SafeDispose( ref App.sResourceManager.mTextureInfos[mId].mTexture2D );

		// テクスチャリスト上の位置を無効にします。
		mId = -1;
	}
}
