<%@ Control Language="C#" %><div class="cart">modern cart 1.0</div>
