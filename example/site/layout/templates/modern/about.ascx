<%@ Control Language="C#" %><div class="about">modern about</div>
